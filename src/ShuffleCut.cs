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
    /// The pick order is kept in selecteds. Earlier picks rise higher: with 3 stacks the first
    /// rises 9, the second 7 and the third 5.
    /// </summary>
    public void AddSetOrder(ShuffleCutObj cutobj){
        selecteds.Add(cutobj.set_idx);
        float y_rev = (cutobjs.Count - selecteds.Count) * 2 + 5;
        foreach(var card in cutobj.cards){
            iTween.MoveTo(card.gameObject, iTween.Hash(
                "y", card.transform.position.y + y_rev,
                "time", 1f,
                "easetype", iTween.EaseType.easeInOutCirc));
            // Each card's raised position is added to the camera bounds so it stays framed.
            CameraFly.Instance.AddBounds(new Bounds(
                card.transform.position + Vector3.up * y_rev,
                Vector3.one * 5f));
        }
        iTween.MoveBy(CameraFly.Instance.gameObject, iTween.Hash(
            "y", 2f,
            "time", 1f,
            "easetype", iTween.EaseType.easeOutQuad));
        // The look target climbs 2 per pick, keeping pace with the camera's 2-unit rise.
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

    IEnumerator end_wait(){
        Destroy(GetComponent<PanelAssistant>());

        // Unparented so that destroying the parent does not cut the 0.5 s fade short.
        transform.parent = null;

        yield return new WaitForSeconds(0.5f);
        Destroy(this.gameObject);
    }
}
