/*
 * Runs the finger-shuffle step. start_anim brings in the spotlight and camera and sets every card
 * face down, then marks next_visible_start once the cards have settled. Update turns mouse drags
 * over the floor into pushes on nearby cards, and the first press also starts next_visible_wait.
 * That coroutine waits for the cards to settle, then shows the Next button after 4 seconds, and
 * the button's first touch advances the step and logs an event. EndAnim fades everything and
 * destroys the object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ShuffleFinger : Selector
{
    private static ShuffleFinger me = null;

    private Word next_button;
    private Transform tlight;

    /// <summary>
    /// Set by start_anim once the cards settle.
    /// </summary>
    private bool next_visible_start = false;
    /// <summary>
    /// Makes the body of next_visible_wait run only once, however many presses start it.
    /// </summary>
    private bool next_visible_started = false;
    private bool ended = false;

    public float radius{
        get{
            if(StepDirector.Instance.miner_type == 1){
                return 13f;
            }
            else{
                return 10f;
            }
        }
    }
    /// <summary>
    /// The camera looks down from 40 when miner_type is 1, otherwise from 32.
    /// </summary>
    float camera_y {
        get {
            if(StepDirector.Instance.miner_type == 1){
                return 40f;
            }
            else{
                return 32f;
            }
        }
    }

    public static ShuffleFinger Instance{
        get{
            return me;
        }
    }
    
    void Awake(){
        me = this;
    }
    
    void Start(){
        this.next_button = transform.FindChild("NextButton").GetComponent<Word>();
        this.next_button.text = UIString.Get("next");
        // Hidden until next_visible_wait fades it in.
        this.next_button.opacity = 0f;

        StartCoroutine("start_anim");
    }

    /// <summary>
    /// The spotlight hangs over the middle, the camera climbs to camera_y looking down on the
    /// cards, which are turned face down and kept inside radius. Once none is still falling,
    /// next_visible_start lets the Next button come.
    /// </summary>
    IEnumerator start_anim(){
        this.tlight = transform.FindChild("ShuffleFingerSpotlight");
        this.tlight.parent = null;
        this.tlight.position = Vector3.up * this.tlight.position.y;
        this.tlight.eulerAngles = Vector3.right * 90;
        LightFly.Attach(this.tlight).FadeIn(1f);

        List<Card> cards = new List<Card>();
        foreach(GameObject oshadow in GameObject.FindGameObjectsWithTag("Shadow")){
            CardShadow shadow = oshadow.GetComponent<CardShadow>();
            if(!shadow || !shadow.card) continue;
            shadow.light = this.tlight;
            Card card = shadow.card.GetComponent<Card>();
            if(card){
                card.forceback = true;
                cards.Add(card);
            }
        }

        // camera
        Transform target = CameraFly.Instance.CreateLookTarget(1f);
        iTween.Stop(target.gameObject);
        iTween.MoveTo(target.gameObject, iTween.Hash(
            "position", Vector3.zero,
            "time", 2f,
            "easetype", iTween.EaseType.easeOutSine));
        // The camera is nearly overhead at (0, camera_y, -1).
        iTween.MoveTo(CameraFly.Instance.gameObject, iTween.Hash(
            "position", new Vector3(0, this.camera_y, -1f),
            "time", 2f,
            "easetype", iTween.EaseType.easeOutSine));

        // The cards lie once none of them is above the floor by more than its own size.
        while(true){
            bool lying = true;
            foreach(Card card in cards){
                // Destroyed cards are skipped, so they never hold up the wait.
                if(card && Card.HEIGHT_SCALE < card.transform.position.y){
                    lying = false;
                }
            }
            if(lying) break;
            yield return null;
        }
        this.next_visible_start = true;
    }

    private Vector3 prev_finger_position = Vector3.zero;

	void Update () {
        // A press counts only if it hits the Floor layer within 100 units, and each such press
        // restarts the wait coroutine, which returns at once after the first.
        if(Input.GetMouseButtonDown(0)){
            Vector3 mpos = Input.mousePosition;
            Ray ray = Camera.main.ScreenPointToRay(mpos);
            RaycastHit rhit;
            if(Physics.Raycast(ray, out rhit, 100,
                    1 << LayerMask.NameToLayer("Floor")))
            {
                prev_finger_position = rhit.point;

                StartCoroutine("next_visible_wait");
            }
        }
        else if(Input.GetMouseButton(0)){
            Vector3 mpos = Input.mousePosition;
            Ray ray = Camera.main.ScreenPointToRay(mpos);
            RaycastHit rhit;
            if(Physics.Raycast(ray, out rhit, 100,
                    1 << LayerMask.NameToLayer("Floor")))
            {
                float pw = 1f;
                float r = 2.5f;
                // A sphere of radius 2.5 whose centre sits 1.25 above the touch point collects the
                // nearby colliders.
                Collider[] hits = Physics.OverlapSphere(
                    rhit.point + Vector3.up * r / 2,
                    r);
                // Sorted by top height, highest first, so the card on top gets the strongest push.
                Array.Sort(hits, (Collider c1, Collider c2)=>{
                    float y1 = c1.bounds.max.y;
                    float y2 = c2.bounds.max.y;
                    if(y1 == y2) return 0;
                    return y1 < y2 ? 1 : -1;
                });

                // hit all card
                int cnt = 0;
                foreach(Collider hit in hits){
                    // Only colliders on the Card layer are pushed, and only they reduce pw.
                    if(hit.gameObject.layer == LayerMask.NameToLayer("Card")){
                        // vp is the drag since the last frame. It is rebased on
                        // prev_finger_position at the end of the loop.
                        Vector3 vp = rhit.point - prev_finger_position;
                        Vector3 rp = new Vector3(UnityEngine.Random.Range(-1f,1f),
                            UnityEngine.Random.Range(-1,1f)*0.01f,
                            UnityEngine.Random.Range(-1,1f));
                        hit.rigidbody.AddForceAtPosition( // bad a little
                            vp * 10 * UnityEngine.Random.Range(1f,1f) * pw,
                            rhit.point, ForceMode.Impulse);
                        // Also pushes each card away from the world origin, in proportion to its
                        // distance from it and to the drag speed, times a random factor between 1
                        // and 2.
                        hit.rigidbody.AddForce(
                            hit.transform.position *
                            vp.magnitude * 10f * UnityEngine.Random.Range(1f, 2f) *
                            Time.deltaTime
                        );
                        // Here the factor works out to 0.8, so pushes down the sorted list go 1,
                        // 0.8, 0.64 and so on.
                        pw *= 0.7f + (1-(float)cnt/hits.Length) * 0.1f;
                    }
                }

                prev_finger_position = rhit.point;
            }
        }
	}

    /// <summary>
    /// Starting this coroutine a second time returns at once.
    /// </summary>
    IEnumerator next_visible_wait(){
        if(this.next_visible_started) yield break;
        next_visible_started = true;

        while(!next_visible_start) yield return null;

        yield return new WaitForSeconds(4f);
        this.next_button.Fade(1f, 1f);
        bool touched=false;
        // The local flag makes only the first touch advance the step.
        TouchSide.Attach(this.next_button).OnTouch((TouchSide.Event evt) => {
            if(touched) return false;
            touched = true;
            StepDirector.Instance.step ++;
            var gae = new GoogleAnalytics.GAEvent();
            gae.category = "shufflefinger";
            gae.action = "next";
            // The label is "id-title:" (only when a category was selected and is set), then the
            // spread title and ":", then kind.
            string lab = string.Empty;
            if(StepDirector.Instance.category_selected){
                var cat = StepDirector.Instance.category;
                if(cat != null) lab = cat.id + "-" + cat.title + ":";
            }
            lab += StepDirector.Instance.spread_data.title + ":";
            gae.label = lab + StepDirector.Instance.kind;
            GoogleAnalytics.Instance.Add(gae);
            return true;
        });
    }

    public override void EndAnim(){
        if(ended) return;

        ended = true;
        LightFly.Attach(this.tlight).FadeDestroy(0.5f);
        // Clears the footer's Next action before the fade.
        Footer.Instance.SetNext(null, null);
        MeshAlpha.FadeWithWord(this, 0f, 0.5f);
        StartCoroutine("end_wait");
    }

    IEnumerator end_wait(){
        Destroy(GetComponent<PanelAssistant>());

        // Detaches from its parent and is destroyed after the 0.5-second fade.
        transform.parent = null;

        yield return new WaitForSeconds(0.5f);
        Destroy(this.gameObject);
    }
}
