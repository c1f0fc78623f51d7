/*
 * Runs the cut step: start_anim collects every card that has a shadow, sorts them left to right
 * and lays them out as three stacks, each owned by a ShuffleCutObj spawned from vcutobj. A touch
 * on a stack reaches AddSetOrder through Instance, and AddSetOrder records the stack's index in
 * selecteds and lifts its cards. start_anim polls selecteds until every stack is in it, then hands
 * the cut deck to StepDirector.cards and advances the step after 1.5 seconds. EndAnim fades the
 * light and words and destroys the object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ShuffleCut : Selector
{
    public Transform vcutobj;
    public Transform vcircle;

    private Transform tlight;

    private List<ShuffleCutObj> cutobjs = new List<ShuffleCutObj>();
    private List<int> selecteds = new List<int>();    
    private bool ended = false;

    float camera_y {
        get { return 20f; }
    }

    private static ShuffleCut me = null;
    public static ShuffleCut Instance{
        get{
            return me;
        }
    }

    void Awake(){
        me = this;
    }
    
    void Start(){
        StartCoroutine("start_anim");
    }

    /// <summary>
    /// The shuffled cards are gathered from left to right into a deck and cut into three stacks
    /// lying side by side, each under a ShuffleCutObj. When every stack is picked the deck is the
    /// stacks in picked order, and the step moves on.
    /// </summary>
    IEnumerator start_anim(){
        // Unparented and moved above the origin, keeping its own height and pointing straight
        // down.
        this.tlight = transform.FindChild("ShuffleCutSpotlight");
        this.tlight.parent = null;
        this.tlight.position = Vector3.up * this.tlight.position.y;
        this.tlight.eulerAngles = Vector3.right * 90;
        LightFly.Attach(this.tlight).FadeIn(1f);

        List<Card> deck = new List<Card>();
        foreach(GameObject oshadow in GameObject.FindGameObjectsWithTag("Shadow")){
            CardShadow shadow = oshadow.GetComponent<CardShadow>();
            // Shadows without a card, or whose card has no Card component, are skipped.
            if(!shadow || !shadow.card || !shadow.card.GetComponent<Card>()) continue;
            shadow.light = this.tlight;
            deck.Add(shadow.card.GetComponent<Card>());
        }
        deck.Sort((Card c1, Card c2) => c1.transform.position.x.CompareTo(c2.transform.position.x));

        // camera
        CameraFly.Instance.ClearBounds();
        Transform target = CameraFly.Instance.CreateLookTarget(1f);
        iTween.Stop(target.gameObject);
        iTween.MoveTo(target.gameObject, iTween.Hash(
            "position", Vector3.zero,
            "time", 1.5f,
            "easetype", iTween.EaseType.easeOutSine));
        iTween.MoveTo(CameraFly.Instance.gameObject, iTween.Hash(
            "position", new Vector3(0, this.camera_y, -this.camera_y * 0.3f),
            "time", 1.5f,
            "easetype", iTween.EaseType.easeOutSine));

        const int SETS = 3;
        const float SET_DIFF = 4f;
        for(int i = 0; i < SETS; ++i){
            // Stacks sit at x = -4, 0 and 4.
            Vector3 set_pos = Vector3.right * (i - (SETS - 1) / 2f) * SET_DIFF;
            Transform tcut = Instantiate(vcutobj) as Transform;
            tcut.position = set_pos;
            ShuffleCutObj cutobj = tcut.GetComponent<ShuffleCutObj>();
            cutobj.set_idx = i;
            cutobj.cards = new List<Card>();
            // Integer division spreads any remainder toward later stacks. For example, 22 cards
            // split into 0..7, 7..14 and 14..22, giving 7, 7 and 8 cards.
            int from = deck.Count * i / SETS;
            int to = deck.Count * (i + 1) / SETS;
            for(int j = from; j < to; ++j){
                Card card = deck[j];
                // Made kinematic so physics doesn't fight the iTween moves.
                card.rigidbody.isKinematic = true;
                // The first card of a stack is its top.
                Vector3 pos = set_pos + Vector3.up * (0.1f + (to - j) * 0.02f);
                // A 7-card stack spans heights from 0.24 for its first card down to 0.12 for its
                // last.
                iTween.MoveTo(card.gameObject, iTween.Hash(
                    "position", pos,
                    "time", 1f,
                    "easetype", iTween.EaseType.easeInOutQuad));
                iTween.RotateTo(card.gameObject, iTween.Hash(
                    "rotation", Vector3.right * 90,
                    "time", 1f,
                    "easetype", iTween.EaseType.easeInOutQuad));
                cutobj.cards.Add(card);
            }
            cutobjs.Add(cutobj);
            CameraFly.Instance.AddBounds(new Bounds(set_pos, Vector3.one * 5f));
        }

        while(selecteds.Count < cutobjs.Count) yield return null;

        // selecteds holds stack indices in pick order, so picking 2, 0 and 1 puts stack 2's cards
        // first.
        List<Card> cut_deck = new List<Card>();
        foreach(int set_idx in selecteds){
            cut_deck.AddRange(cutobjs[set_idx].cards);
        }
        StepDirector.Instance.cards = cut_deck;

        yield return new WaitForSeconds(1.5f);
        StepDirector.Instance.step ++;
    }

    public void AddSetOrder(ShuffleCutObj cutobj){
        selecteds.Add(cutobj.set_idx);
        // Earlier picks are lifted higher: with 3 stacks the lifts are 9, 7 and 5.
        float y_rev = (cutobjs.Count - selecteds.Count) * 2 + 5;
        foreach(var card in cutobj.cards){
            iTween.MoveTo(card.gameObject, iTween.Hash(
                "y", card.transform.position.y + y_rev,
                "time", 1f,
                "easetype", iTween.EaseType.easeInOutCirc));
            CameraFly.Instance.AddBounds(new Bounds(
                card.transform.position + Vector3.up * y_rev,
                Vector3.one * 5f));
        }
        iTween.MoveBy(CameraFly.Instance.gameObject, iTween.Hash(
            "y", 2f,
            "time", 1f,
            "easetype", iTween.EaseType.easeOutQuad));
        // The look target climbs 2 units per pick, following the raised stacks.
        iTween.MoveTo(CameraFly.Instance.look_target.gameObject, iTween.Hash(
            "position", Vector3.up * (float)selecteds.Count * 2f,
            "time", 3f,
            "easetype", iTween.EaseType.easeOutCirc
            ));
    }

    public override void EndAnim(){
        if(ended) return;

        ended = true;
        LightFly.Attach(this.tlight).FadeDestroy(0.5f);
        MeshAlpha.FadeWithWord(this, 0f, 0.5f);
        StartCoroutine("end_wait");
    }

    /// <summary>
    /// Detaches from its parent and is destroyed after the same 0.5 seconds the word fade takes.
    /// </summary>
    IEnumerator end_wait(){
        Destroy(GetComponent<PanelAssistant>());

        transform.parent = null;

        yield return new WaitForSeconds(0.5f);
        Destroy(this.gameObject);
    }
}
