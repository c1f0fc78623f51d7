/*
 * Touchable card stack for the cut, where the first touch reports the stack to
 * ShuffleCut.AddSetOrder, fades its tints and destroys it after a second, and later touches are
 * refused.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShuffleCutObj : MonoBehaviour
{
    /// <summary>
    /// Index of this stack in ShuffleCut's list, written into selecteds.
    /// </summary>
    public int set_idx;

    public List<Card> cards;

    public bool selected = false;

    void Start(){
        var touch = TouchSide.Attach(this);
        touch.OnTouch((TouchSide.Event evt) => {
            if(!selected){
                ShuffleCut.Instance.AddSetOrder(this);
                selected = true;
                foreach(var tint in GetComponentsInChildren<TintFade>()){
                    tint.FadeOut(1f);
                }
                Destroy(gameObject, 1f);
                return true;
            }
            return false;
        });
    }
}
