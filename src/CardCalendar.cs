/*
 * Shows a result card on a calendar day and flies it into place. Awake hides the renderer. Start
 * builds the mesh, waits 0.5 s, then tweens the card from a random offset and spin back to the
 * position and angles recorded in Make. Every instance shares one two-sided mesh built by the
 * first card.
 */
using UnityEngine;
using System.Collections;

public class CardCalendar : MonoBehaviour {
    public int cardIdx = 0;
    private bool animate_flag = false;
    static Mesh shared_mesh = null;
    bool _visible = true;
    public bool visible {
        get { return _visible; }
        set {
            bool old = _visible;
            _visible = value;
            // Touches the renderer only when the value changes. Because _visible starts true, the
            // false set in Awake does switch the renderer off.
            if (old != _visible) {
                renderer.enabled = _visible;
            }
        }
    }

    Vector3 lpos = Vector3.zero;
    Vector3 leuler = Vector3.zero;

    void Awake() {
        visible = false;
    }

    IEnumerator Start() {
        Make();
        yield return new WaitForSeconds(.5f);
        StartAnim();
    }

    public void Make() {
        MeshHelper mh = MeshHelper.Attach(this);
        // The two-quad mesh is built once, by whichever card calls Make first, and is then reused
        // by every card.
        if (shared_mesh == null) {
            mh.MultiplyMesh(2, em);
            shared_mesh = mh.mesh;
        }

        mh.mesh = shared_mesh;

        // Records the resting pose given by CalendarDay; StartAnim tweens back to these values, so
        // Make must run first.
        lpos = transform.localPosition;
        leuler = transform.localEulerAngles;

        // Deeper cards are more transparent: index 0, 1 and 2 give alpha 1, 0.7 and 0.4.
        mh.Color(new Color(1f, 1f, 1f, (1f - 0.3f * cardIdx)));
    }

    public void StartAnim() {
        if (!animate_flag) {
            animate_flag = true;
            iTween.Stop(gameObject);
            transform.localPosition =
                lpos + new Vector3(
                    Random.Range(0.2f, 0.25f),
                    Random.Range(-0.01f, 0.01f),
                    Random.Range(-0.01f, 0.01f)) * 0.12f;
            transform.localEulerAngles = new Vector3(Random.Range(-180f, 180f),
                                                     Random.Range(-180f, 180f),
                                                     Random.Range(-180f, 180f));
            iTween.MoveTo(gameObject, iTween.Hash(
                "position", lpos, "time", Random.Range(1f, 1f), "islocal", true,
                "easetype", iTween.EaseType.easeInOutQuad));
            iTween.RotateTo(gameObject, iTween.Hash(
                "rotation", leuler, "time", Random.Range(1.3f, 1.3f), "islocal", true,
                "easetype", iTween.EaseType.easeOutQuad));

            MeshAlpha.StopInChildren(this);
            MeshAlpha.Fade(this, -1f, 1f);
            visible = true;
        }
    }

    public void EndAnim() {
        if (animate_flag) {
            animate_flag = false;
            iTween.Stop(gameObject);
            visible = false;
            return;
        }
    }

    /// <summary>
    /// Each quad uses half the texture width: quad 0 shows the left half and quad 1 is turned 180°
    /// about Y and shows the right half, giving a front and a back.
    /// </summary>
    static void em(int idx, ref Vector3 rotate, ref Vector3 pos, ref Vector3 scale, ref Vector2[] uvs) {
        scale = new Vector3(0.58f, 1, 1) * 0.05f;
        for (int ii = 0; ii < uvs.Length; ii++) {
            uvs[ii].x *= 0.5f;
        }

        if (idx == 1) {
            rotate = Vector3.up * 180;
            for (int ii = 0; ii < uvs.Length; ii++) {
                uvs[ii].x += 0.5f;
            }
        }
    }
}
