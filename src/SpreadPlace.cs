/*
 * Builds one selectable spread panel: Make scales the mesh under the "SpreadPlace" child to the
 * spread's grid size, and Start fades it in and sends touches to the SpreadSelector singleton.
 * OnCenter and OnUnCenter move and fade the Title and Note children, start or end the card-place
 * animations, and manage a delayed stamina panel. center_flag keeps repeated calls in the same
 * state from replaying animations. Make depends on spread_place, which Awake sets; Unity runs
 * Awake during Instantiate, so calling Make right after instantiating works.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpreadPlace : CenterMenu
{
    public Transform vcardplace, vorbnumpanel;
    public SpreadData spreaddata;
    public float deg;
    /// <summary>
    /// Spacing per grid unit: x and z turn grid coordinates into local offsets, y gives height;
    /// Make and draw_cards both multiply by 0.12 on top of this.
    /// </summary>
    public static Vector3 diff_card = new Vector3(1f, 0.5f, 1.15f);
    private bool center_flag = true;
    private bool drawed_flag;
    private Transform spread_place;
    private List<CardPlace> cardplaces;

    void Awake() {
        spread_place = transform.FindChild("SpreadPlace");
    }

    public override void Make() {
        base.Make();

        MeshHelper mh = MeshHelper.Attach(spread_place);
        Vector2 size = spreaddata.placeSize;
        // One unit of margin is added on each side of the grid; e.g. placeSize (3,2) gives (5*1,
        // 2*0.5, 4*1.15)*0.24 = (1.2, 0.24, 1.104).
        Vector3 diff = new Vector3(
            (size.x + 2) * diff_card.x,
            2 * diff_card.y,
            (size.y + 2) * diff_card.z
            ) * 0.12f * 2;
        mh.Scale(diff);
        // Hidden instantly here so that Start can fade it in over one second.
        MeshAlpha.Fade(spread_place, 0, 0);
    }

    public void Start() {
        MeshAlpha.Fade(spread_place, 1, 1);
        var ts = GetComponent<TouchSide>();
        // Repeat touches are harmless, because GoNext only accepts a spread while none is stored.
        ts.OnTouch(evt => {
            SpreadSelector.Instance.GoNext(spreaddata);
            return true;
        });
    }

    public override void OnCenter() {
        // center_flag starts true, so the first OnCenter animates only if InitPos reports that it
        // did work.
        bool init_work = InitPos();
        if (init_work || !center_flag) {
            // Running fades are stopped first so they don't compete with the new ones.
            MeshAlpha.StopWithWord(this);
            MeshAlpha.FadeWithWord(transform.FindChild("Title"), 1, 1f);
            iTween.MoveTo(transform.FindChild("Title").gameObject, iTween.Hash(
                "position", init_lposes["Title"],
                "islocal", true,
                "time", 1f,
                "easetype", iTween.EaseType.easeOutSine
                ));

            transform.FindChild("Note").GetComponent<Word>().opacity = 1;
            // The note is re-meshed at full opacity and then given a fresh ParticleWord.
            ParticleWord.StopAndReMesh(transform.FindChild("Note"));
            transform.FindChild("Note").gameObject.AddComponent<ParticleWord>();
            iTween.MoveTo(transform.FindChild("Note").gameObject, iTween.Hash(
                "position", init_lposes["Note"],
                "islocal", true,
                "delay", 0.5f,
                "time", 1.5f,
                "easetype", iTween.EaseType.easeOutSine
                ));

            // On the first centering the cards are built one by one; later centerings replay the
            // existing ones.
            if (cardplaces == null) {
                StartCoroutine("draw_cards");
            } else {
                for(int i=0;i<cardplaces.Count;++i){
                    cardplaces[i].StartAnim();
                }
            }
            // Every centering creates a new panel after 1.5 s, unless OnUnCenter stops the
            // coroutine first.
            StartCoroutine("draw_orbpanel");

        } // end !center_flag
        center_flag = true;
    }

    IEnumerator draw_orbpanel () {
        yield return new WaitForSeconds(1.5f);
        Transform transorbpanel = Instantiate(vorbnumpanel) as Transform;
        transorbpanel.parent = transform.FindChild("Note");
        transorbpanel.localScale = Vector3.one;
        transorbpanel.localEulerAngles = Vector3.zero;
        // Placed below the note, at its height plus a 0.14 gap.
        transorbpanel.localPosition = Vector3.up * -(note_size.y + 0.14f);
        transorbpanel.GetComponent<NeedOrbPanel>().SetNum(
            new int[] {
                spreaddata.majer_stamina,
                spreaddata.miner_stamina
            }
        );
    }

    public override void OnUnCenter() {
        bool init_work = InitPos();
        if (init_work || center_flag) {
            MeshAlpha.StopWithWord(this);
            MeshAlpha.FadeWithWord(transform.FindChild("Title"), 0.2f, 0.5f);
            iTween.MoveTo(transform.FindChild("Title").gameObject, iTween.Hash(
                "position", init_lposes["Title"] - Vector3.up * 0.1f,
                "islocal", true,
                "delay", 0.3f,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeOutSine
                ));

            // During initialization the note is hidden at once. Otherwise the particle fade is
            // tried, and a plain mesh fade is used if it returns false.
            if (init_work) {
                transform.FindChild("Note").GetComponent<Word>().opacity = 0;
            } else if(!ParticleWord.FadeOutAndReMesh(transform.FindChild("Note"))) {
                MeshAlpha.FadeWithWord(transform.FindChild("Note"), 0, 0.5f);
            }
            iTween.MoveTo(transform.FindChild("Note").gameObject, iTween.Hash(
                "position", init_lposes["Note"] + Vector3.up * 0.05f,
                "islocal", true,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeOutSine
                ));

            if (cardplaces != null) {
                for(int i=0;i<cardplaces.Count;++i){
                    cardplaces[i].EndAnim();
                }
            }
            // Stops a panel that is still pending and ends any panels already created.
            StopCoroutine("draw_orbpanel");
            foreach (NeedOrbPanel nop in transform.GetComponentsInChildren<NeedOrbPanel>()) {
                nop.EndAnim();
            }

        }
        center_flag = false;
    }

    IEnumerator draw_cards () {
        // cardplaces is set before the first yield, so an OnCenter arriving mid-build replays the
        // cards instead of starting a second build.
        cardplaces = new List<CardPlace>();
        for (int i = 0; i < spreaddata.positions.Count; ++i) {
            var line = spreaddata.positions[i];
            Transform transcardplace = Instantiate(vcardplace) as Transform;
            transcardplace.parent = spread_place;
            // E.g. grid position (2,-1) gives local (0.24, 0.05, -0.138).
            transcardplace.localPosition =
                Vector3.up * 0.05f + new Vector3(
                    diff_card.x * line.position.x,
                    diff_card.y * 0,
                    diff_card.z * line.position.y
                ) * 0.12f;
            transcardplace.localEulerAngles = Vector3.up * line.degree;

            CardPlace cardplace = transcardplace.GetComponent<CardPlace>();
            cardplace.Make();
            cardplaces.Add(cardplace);
            cardplace.StartAnim();
            // Cards appear 0.1 s apart, so n cards take about n*0.1 s.
            yield return new WaitForSeconds(0.1f);
        }
    }
}
