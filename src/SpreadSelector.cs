/*
 * Shows the available spreads as a carousel of SpreadPlace panels and handles choosing one. The
 * spread list is resolved lazily, from the selected category's subcategories or else the
 * non-category spreads. create_anim adds the panels one by one. Each frame Draw places them on a
 * circle and turns and moves the camera around the ring. GoNext records the choice and EndAnim
 * scatters and destroys the carousel. The nexted and ended flags stop drawing and centering once
 * either has happened.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SpreadSelector : HorizontalMenus
{
    public Transform vspread_place;
    const float END_WAIT=1.5f;
    List<SpreadData> _spread_datas;
    float light_y_deg;
    float camera_y_deg;
    float time_camera_y_deg;
    float camera_y = 4.0f;
    bool nexted, ended;

    /// <summary>
    /// The result is cached after the first read. A selected category with no subcategories gives
    /// an empty list, not the non-category fallback.
    /// </summary>
    List<SpreadData> spread_datas {
        get {
            if (_spread_datas == null) {
                if (StepDirector.Instance.category_selected) {
                    Category cat = StepDirector.Instance.category;
                    if (cat != null) {
                        _spread_datas = new List<SpreadData>();
                        foreach (SubCategory subcat in SubCategory.List(StepDirector.Instance.category.id)) {
                            _spread_datas.Add(subcat.spread);
                        }
                    }
                }
                if (_spread_datas == null) { // only can see non-category spread
                    _spread_datas = SpreadData.ListNonCategory();
                }
            }
            return _spread_datas;
        }
    }

    /// <summary>
    /// Half the base width, so panels sit closer together on the ring.
    /// </summary>
    protected override float oneWidth {
        get { return base.oneWidth * 0.5f; }
    }

    public float radius { get; set; }

    /// <summary>
    /// Set in Awake and read by SpreadPlace touch handlers; the last instance to wake wins.
    /// </summary>
    static SpreadSelector me = null;
    public static SpreadSelector Instance { get { return me; } }
    void Awake () {
        me = this;
    }

    void Start () {
        // Clears any earlier choice so that GoNext will accept a new one.
        StepDirector.Instance.spread_data = null;

        time_camera_y_deg = camera_y_deg = CameraFly.Instance.transform.eulerAngles.y;
        radius = 8.0f;
        StartCoroutine("create_anim");

        var target = CameraFly.Instance.look_target;
        if (!target) target = CameraFly.Instance.CreateLookTarget(radius);
        iTween.Stop(target.gameObject);
        iTween.MoveTo(target.gameObject, iTween.Hash(
            "position", Vector3.up * 6,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutQuad
            ));

        // StartCoroutine runs create_anim up to its first yield, so the first panel has already
        // been added when Init runs.
        Init(); // scroller init
    }

    IEnumerator create_anim () {
        // With no spreads, a back dialog is shown and the loop below does nothing.
        if (spread_datas.Count == 0) {
            Dialog dialog = StepDirector.Instance.AddDialog();
            dialog.text = UIString.Get("non-spread");
            dialog.OnSubmit(UIString.Get("back"), () => {
                StepDirector.Instance.GoBack();
                return true;
            });
        }
        for (int i = 0; i <spread_datas.Count; ++i) {
            var spread_data = spread_datas[i];
            var spread_place = CreateSpreadPlace(spread_data);
            spread_place.transform.parent = transform;
            spread_place.transform.localEulerAngles = Vector3.zero;
            spread_place.transform.localScale = Vector3.one;

            Add(spread_place);
            // The carousel re-centers after each addition, with 0.5 s between panels.
            SendCenter();
            yield return new WaitForSeconds(0.5f);
        } // end i

    }

    public SpreadPlace CreateSpreadPlace(SpreadData spread_data) {
        Transform t = Instantiate(vspread_place) as Transform;
        SpreadPlace spread_place = t.GetComponent<SpreadPlace>();
        spread_place.spreaddata = spread_data;
        spread_place.title = spread_data.title;
        spread_place.note = spread_data.note;
        spread_place.Make();

        return spread_place;
    }

    public override void Draw (float x) {
        if (ended || nexted) {
            return;
        }
        // draw circle
        PanelAssistant pa = GetComponent<PanelAssistant>();
        if (!pa) {
            return;
        }
        // Arc length over radius gives radians, turned into degrees; e.g. oneWidth 1, four panels,
        // radius 8: angle = 4/4/(2π)*360 ≈ 57.3°, each_deg ≈ 14.3°.
        float plw = oneWidth * panels.Count;
        float circle_r = radius / 2;
        float angle = plw / circle_r / (2 * Mathf.PI) * 360;
        float each_deg = angle / panels.Count;
        float px = 0;
        foreach (var place in panels) {
            // place position
            Vector3 placepos = Vector3.forward * circle_r + Quaternion.Euler(
                Vector3.up * each_deg * (-(px+x) / oneWidth)
                ) * Vector3.forward * (-circle_r);
            place.transform.localPosition = placepos;
            place.transform.localEulerAngles = Vector3.up * each_deg * (-(px+x) / oneWidth);
            px += oneWidth;
        } // end place
        
        // camera and light_y_deg
        time_camera_y_deg += Time.deltaTime * -5;
        // Eased toward the target each frame; the smoothing depends on frame time.
        camera_y_deg = Mathf.Lerp(camera_y_deg, CameraYDeg(x), Time.deltaTime*10);
        CameraFly.Instance.transform.localEulerAngles = Vector3.up * -camera_y_deg;

        light_y_deg = Mathf.Lerp(light_y_deg, CameraYDeg(x), Time.deltaTime*0.5f);
        Quaternion q = Quaternion.Euler(-CameraFly.Instance.transform.localEulerAngles);
        // The camera is placed radius units behind along its own yaw, at height camera_y, and
        // eased there.
        Vector3 pos = q * Vector3.forward * -radius;
        Vector3 posi = CameraFly.Instance.transform.position;
        pos.y = camera_y;
        posi = Vector3.Lerp(posi, pos, Time.deltaTime * 2);
        CameraFly.Instance.transform.position = posi;
    }

    private float CameraYDeg (float x) {
        // Scrolling through every panel is one full turn; e.g. four panels and x = 2*oneWidth give
        // 180° plus drift. Max avoids dividing by zero when there are no panels.
        return x / oneWidth / Mathf.Max(1, panels.Count) * 360 + time_camera_y_deg;
    }

    /// <summary>
    /// After a choice or exit, no panel gets re-centered.
    /// </summary>
    protected override void SendCenter () {
        if (ended || nexted) {
            return;
        }
        base.SendCenter();
    }

    public void GoNext (SpreadData spreaddata) {
        // Only the first choice counts until Start clears spread_data again.
        if (StepDirector.Instance.spread_data == null) {
            StepDirector.Instance.spread_data = spreaddata;

            StepDirector.Instance.step ++;
            NextAnim();

            GoogleAnalytics.GAEvent ev = new GoogleAnalytics.GAEvent();
            ev.category = "spread";
            ev.action = "select";
            string prefix = string.Empty;
            if (StepDirector.Instance.category_selected) {
                Category cat = StepDirector.Instance.category;
                if (cat != null) {
                    prefix = cat.id + "-" + cat.title + ":";
                }
            }
            // The label has the form "id-title:spread", or just the spread title when no category
            // applies.
            ev.label = prefix + spreaddata.title;
            GoogleAnalytics.Instance.Add(ev);
        }
    }

    void NextAnim () {
        if (!nexted) {
            nexted = true;
            StartCoroutine("next_anim");
        }
    }

    IEnumerator next_anim () {
        // Clearing the menu's left and right handlers stops further scrolling input.
        MenuUI.Instance.on_left = null;
        MenuUI.Instance.on_right = null;
        yield break;
    }

    public override void EndAnim () {
        // Guarded so that the exit runs only once.
        if (!ended) {
            ended = true;
            StartCoroutine("end_anim");
        }
    }

    IEnumerator end_anim () {
        MenuUI.Instance.on_left = null;
        MenuUI.Instance.on_right = null;
        MenuUI.Instance.show = false;
        PanelAssistant pa = GetComponent<PanelAssistant>();
        // Stops panel creation so that no new panel appears during the exit.
        StopCoroutine("create_anim");
        foreach (SpreadPlace place in panels) {
            place.OnUnCenter();
            // Each panel is flung outward to 3–4 times its position with ±3 sideways jitter, faded
            // over one second, and disabled.
            iTween.MoveTo(place.gameObject, iTween.Hash(
                "islocal", true,
                "position", place.transform.localPosition*(3 + UnityEngine.Random.Range(0.0f, 1.0f))+Vector3.right*UnityEngine.Random.Range(-3.0f, 3.0f),
                "time", 1.0f + UnityEngine.Random.Range(0.0f, 0.5f),
                "easetype", iTween.EaseType.easeInQuad
                ));
            MeshAlpha.StopWithWord(place);
            MeshAlpha.FadeWithWord(place, 0, 1.0f);
            place.enabled = false;
        }

        // END_WAIT (1.5 s) covers the longest tween (1.0 + 0.5 s) before the object is destroyed.
        yield return new WaitForSeconds(END_WAIT);
        // The panels are children of this object, so they are destroyed with it.
        Destroy(this.gameObject);
    }
}
