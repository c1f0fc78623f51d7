/*
 * Runs the category-selection step as a ring of menu panels around a floating, spinning card.
 * Start lets create_anim wait a second, spawn the card, spotlight and other scene objects from
 * vobjs, start card_anim, then add one panel per category every half second. Draw lays the panels
 * on a circle from the scroll offset and turns the camera and spotlight to match, while
 * ChangeFrontTexture swaps the card face and swings it toward the view. GoNext stores the chosen
 * category and plays next_anim, which advances the step, and EndAnim fades everything and destroys
 * the object. Once nexted or ended is set, Draw and SendCenter do nothing and neither exit plays
 * twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SecondSelector : HorizontalMenus
{
    /// <summary>
    /// Panels sit half the base width apart, and both Draw and CameraYDeg divide by this halved
    /// width.
    /// </summary>
    protected override float oneWidth{
        get{
            return base.oneWidth * 0.5f;
        }
    }
    /// <summary>
    /// 45 degrees per second, one free turn of the card every 8 seconds.
    /// </summary>
    private const float MIN_CARD_ROT_SPEED = 360f / 8;
    private float card_rot_speed = MIN_CARD_ROT_SPEED;
    private float radius = 10f;
    private float camera_y = 4f;
    public Transform vobjs;
    public Transform vpanel;
    public int second_type;
    private Transform objs;
    private Transform card;
    private Transform card_front;
    private Transform card_born;
    private Transform light_born;
    private float card_born_y_deg;
    private float timer_y;
    /// <summary>
    /// 0 spins freely, 1 asks card_anim to start a turn toward the camera, 2 waits for that turn to
    /// finish.
    /// </summary>
    private int rotate_state = 0;
    private float light_y_deg;
    private float camera_y_deg;
    /// <summary>
    /// Drifts by -5 degrees per second in Draw and is added to every camera angle, so the view
    /// keeps turning slowly even without scrolling.
    /// </summary>
    private float time_camera_y_deg;
    private bool nexted = false;
    private bool ended = false;
   
    // singleton
    private static SecondSelector me = null;
    public static SecondSelector Instance{
        get{
            return me;
        }
    }
    private void Awake(){
        me = this;
    }
    private void Start(){
        // Both start at the camera's current yaw, so the first Lerp in Draw begins from where the
        // camera already points.
        this.camera_y_deg = this.time_camera_y_deg =
            CameraFly.Instance.transform.eulerAngles.y;
        
        // Cleared so the first GoNext call is accepted.
        StepDirector.Instance.category = null;
        // Started by name so next_anim and end_anim can stop it with StopCoroutine("create_anim").
        this.StartCoroutine("create_anim");

        Init();
    }

    IEnumerator create_anim(){
        List<Category> categorys = Category.List(
            StepDirector.Instance.event_type);

        // With no categories a dialog offers to go back, but the coroutine still goes on to spawn
        // the scene objects and simply adds no panels.
        if(categorys.Count == 0){
            var dialog = StepDirector.Instance.AddDialog();
            dialog.text = UIString.Get("non-event");
            dialog.OnSubmit(UIString.Get("back"), ()=>{
                StepDirector.Instance.GoBack();
                return true;
            });
        }
        yield return new WaitForSeconds(1f);

        // obj
        objs = Instantiate(vobjs) as Transform;
        objs.position = Vector3.zero;
        objs.localEulerAngles = Vector3.zero;
        objs.localScale = Vector3.one;

        this.card_born = objs.FindChild("CardBorn");
        this.card = card_born.FindChild("CardTrans");
        this.card_front = card_born.FindChild("CardTransFront");
        this.light_born = objs.FindChild("SpotlightBorn");
        // The card's shadow is cast from the Spotlight under SpotlightBorn, which Draw later
        // turns.
        card.GetComponent<CardTrans>().shadow_light =
            light_born.FindChild("Spotlight");

        // The zero-length fade hides the card at once so that the second call can fade it in over
        // 3 seconds.
        MeshAlpha.FadeInChildren(card_born, 0f, 0f);
        MeshAlpha.FadeInChildren(card_born, 1f, 3f);

        // camera
        Transform camera_target = CameraFly.Instance.CreateLookTarget(this.radius);
        iTween.MoveTo(camera_target.gameObject, iTween.Hash(
            "position", Vector3.up * 3f,
            "time", 0.5f,
            "easetype", iTween.EaseType.easeOutQuad));

        // Started only here because card_anim needs card, card_front and card_born, which were
        // just found.
        StartCoroutine("card_anim");

        int cnt = 0;
        foreach(var category in categorys){
            var tpanel = Instantiate(this.vpanel) as Transform;
            tpanel.parent = this.transform;
            tpanel.localEulerAngles = Vector3.zero;

            var panel = tpanel.GetComponent<MenuPanel>();
            panel.idx = cnt;

            // The vpanel prefab's MenuPanel must also be a SecondMenu and a CenterMenu, because
            // both casts are used without a null check.
            var smenu = (panel as SecondMenu);
            smenu.category = category;

            Add(panel);

            var cmenu = (panel as CenterMenu);
            cmenu.title = category.title;
            cmenu.note = category.note;
            cmenu.Make();

            cnt++;

            // Recentres the scroll after each added panel, and does nothing once nexted or ended
            // is set.
            SendCenter();

            yield return new WaitForSeconds(0.5f);
        }
    }

    IEnumerator card_anim(){
        // atan(0.58/1) is about 30.1 degrees, and with a centred mesh this tilt stands one
        // diagonal of the 0.58 by 1 card upright. The lift of half that diagonal times 3 (1.156 /
        // 2 * 3, about 1.73) puts the lower corner at the base.
        float card_z_deg = Mathf.Atan2(0.58f, 1f);
        card.localEulerAngles = Vector3.forward *
            (card_z_deg * Mathf.Rad2Deg);
        card.localPosition = Vector3.up *
            (new Vector2(0.58f, 1f).magnitude / 2f) * 3f;

        // The face quad is scaled to the card's 1.74 by 3 size and pushed 0.01 toward -z so it
        // draws over the card.
        MeshHelper.Attach(card_front).Scale(new Vector3(0.58f, 1f, 1f) * 3f);
        this.card_front.localEulerAngles = card.localEulerAngles;
        this.card_front.localPosition = card.localPosition +
            Vector3.forward * -0.01f;

        // fuwa fuwa
        float fuwa_height = 0.1f;
        card_born.localPosition += Vector3.up * fuwa_height;

        EaseFunction last_ease = null;
        // Loops every frame until next_anim or end_anim stops it.
        while(true){
            // rotate
            if(rotate_state == 1){
                // The target angle comes from target_x and is normalised into 0..720. next_y_deg
                // keeps the card's whole turns and, if less than 180 degrees ahead, gains one more
                // turn. For example, with the card at 400 and the camera angle at 30 (390 after
                // normalising), the target is 360 + 390 = 750 and the ease ends at 730.
                float camera_y = CameraYDeg(target_x);
                camera_y %= 360;
                camera_y += 360;
                float next_y_deg = (int)(this.card_born_y_deg / 360) * 360 +
                    camera_y;
                if(next_y_deg - card_born_y_deg < 180){
                    next_y_deg += 360;
                }

                if(last_ease) last_ease.Stop();
                last_ease = EaseFunction.Ease(this,
                    (float val) => { this.card_born_y_deg = val; },
                    card_born_y_deg, next_y_deg - 20f, 1f,
                    iTween.EaseType.easeInOutSine
                    );
                rotate_state++;
            }
            else if(rotate_state == 2){
                // Returns to free spin once this object no longer carries an EaseFunction
                // component.
                if(!GetComponent<EaseFunction>())
                    rotate_state = 0;
            }
            else{
                this.card_born_y_deg += Time.deltaTime * this.card_rot_speed;
            }

            card_born.localEulerAngles = Vector3.up * this.card_born_y_deg;
            // Adding cos(t) * dt * 0.1 each frame integrates to 0.1 * sin(t), a bob of ±0.1 with a
            // period of about 6.3 seconds.
            card_born.localPosition += Vector3.up * Mathf.Cos(this.timer_y) *
                Time.deltaTime * fuwa_height;

            yield return null;
            this.timer_y += Time.deltaTime;
        }
    }

    public void ChangeFrontTexture(Texture2D tex){
        StopCoroutine("card_front_anim");
        StartCoroutine("card_front_anim", tex);
        // card_anim sees this on its next frame and swings the card toward the camera.
        this.rotate_state = 1;
    }

    IEnumerator card_front_anim(Texture2D tex){
        // A card that already has a face fades the old one out for 0.5 seconds first, while the
        // first face is hidden at once, and either way the new face then fades in over 0.5
        // seconds.
        if(card_front.renderer.material.mainTexture != null){
            MeshAlpha.StopInChildren(card_front);
            MeshAlpha.Fade(card_front, 0f, 0.5f);
            yield return new WaitForSeconds(0.5f);
        }
        else{
            MeshAlpha.Fade(card_front, 0f, 0f);
        }
        card_front.renderer.material.mainTexture = tex;
        MeshAlpha.Fade(card_front, 1f, 0.5f);
    }

    public override void Draw(float x){
        if(ended || nexted) return;

        var pa = GetComponent<PanelAssistant>();
        // There is no layout before the PanelAssistant exists or after end_anim destroys it.
        if(!pa) return;

        if(this.panels.Count == 0){
            return;
        }

        // The panels' total length is wrapped onto a circle of radius r, so one_deg is the angle
        // one width spans. With radius 10, r is 5 and each panel takes oneWidth / 5 radians, about
        // 11.46 degrees per unit of width.
        float width = this.oneWidth * this.panels.Count;
        float r = this.radius / 2;
        float deg = width / r / (2 * Mathf.PI) * 360f;
        float one_deg = deg / this.panels.Count;

        float title_x = 0f;
        foreach(var panel in panels){
            // The circle is centred at (0, 0, r), so angle 0 is the point nearest the origin.
            // Panel i sits there when x equals -i * oneWidth.
            Vector3 pos = Vector3.forward * r +
                Quaternion.Euler(Vector3.up * one_deg *
                (-(title_x + x) / this.oneWidth)) * Vector3.forward * -r;
            panel.transform.localPosition = pos;
            panel.transform.localEulerAngles = Vector3.up * one_deg *
                -(title_x + x) / this.oneWidth;
            title_x += this.oneWidth;
        }

        // camera
        this.time_camera_y_deg += Time.deltaTime * -5;
        this.camera_y_deg = Mathf.Lerp(this.camera_y_deg, CameraYDeg(x),
            Time.deltaTime * 10f);
        CameraFly.Instance.transform.localEulerAngles =
            Vector3.up * -this.camera_y_deg;

        // light
        this.light_y_deg = Mathf.Lerp(this.light_y_deg,
            CameraYDeg(x), Time.deltaTime * 0.5f);
        this.light_born.localEulerAngles = Vector3.up * this.light_y_deg;

        // The camera eases toward a point 10 units behind its own yaw at height 4, at a rate of 2
        // per second.
        Quaternion cam_q = Quaternion.Euler(
            -CameraFly.Instance.transform.localEulerAngles);
        Vector3 cam_target = cam_q * Vector3.forward * -radius;
        Vector3 cam_pos = CameraFly.Instance.transform.position;
        cam_target.y = this.camera_y;
        cam_pos = Vector3.Lerp(cam_pos, cam_target, Time.deltaTime * 2f);
        CameraFly.Instance.transform.position = cam_pos;
    }

    /// <summary>
    /// A scroll over all panels is one full turn. For example, with 4 panels and x = 2 * oneWidth
    /// the result is 180 plus the drift.
    /// </summary>
    private float CameraYDeg(float x){
        return x / this.oneWidth / this.panels.Count * 360 +
            this.time_camera_y_deg;
    }

    protected override void SendCenter(){
        if(ended || nexted) return;
        base.SendCenter();
    }

    public void GoNext(Category category){
        // Only the first selection is taken, and it also logs a "category/select" event labelled
        // "id-title".
        if(StepDirector.Instance.category == null){
            StepDirector.Instance.category = category;
            NextAnim();
            var gae = new GoogleAnalytics.GAEvent();
            gae.category = "category";
            gae.action = "select";
            gae.label = category.id + "-" + category.title;
            GoogleAnalytics.Instance.Add(gae);
        }
    }

    void NextAnim(){
        if(!this.nexted){
            this.nexted = true;
            StartCoroutine("next_anim");
        }
    }

    /// <summary>
    /// Removes the menu's left and right handlers so no scroll starts during the exit.
    /// </summary>
    IEnumerator next_anim(){
        MenuUI.Instance.on_left = null;
        MenuUI.Instance.on_right = null;

        // objs
        if(objs){
            foreach(var ps in objs.GetComponentsInChildren<ParticleSystem>()){
                ps.Stop();
            }
        }
        MeshAlpha.FadeWithWord(this, 0f, 0.5f);
        MeshAlpha.StopInChildren(objs);
        MeshAlpha.FadeInChildren(objs, 0f, 2f);

        // Destroyed after the same 2 seconds its fade takes.
        Destroy(objs.gameObject, 2f);

        // card
        card.GetComponent<CardTrans>().shadow.DeleteOut(2f);

        // fuwafuwa stop
        StopCoroutine("create_anim");
        StopCoroutine("card_anim");
        iTween.RotateTo(card_born.gameObject, iTween.Hash(
            "y", card_born.localEulerAngles.y + 360f * 4,
            "islocal", true,
            "time", 2f,
            "easetype", iTween.EaseType.easeInQuad));
        iTween.MoveBy(card_born.gameObject, iTween.Hash(
            "y", 2f,
            "islocal", true,
            "time", 2f,
            "easetype", iTween.EaseType.easeInOutQuad));

        yield return new WaitForSeconds(1f);

        // If EndAnim ran during the wait, the step is never advanced.
        if(ended) yield break;

        // light fly
        var light = light_born.GetComponentInChildren<Light>();
        EaseFunction.Ease(this, (float val)=>{
            if(light) light.intensity = val;
        }, light.intensity, 0f, 1f, iTween.EaseType.easeOutQuart);

        // camera
        var look_target = CameraFly.Instance.look_target;
        yield return new WaitForSeconds(1f);

        if(ended) yield break;
        // Reached only 2 seconds after the selection.
        StepDirector.Instance.step ++;
    }

    public override void EndAnim(){
        if(ended) return;
        this.ended = true;
        StartCoroutine("end_anim");
    }

    /// <summary>
    /// Removing the PanelAssistant makes Draw return from then on.
    /// </summary>
    IEnumerator end_anim(){
        Destroy(GetComponent<PanelAssistant>());

        MenuUI.Instance.on_left = null;
        MenuUI.Instance.on_right = null;
        MenuUI.Instance.show = false;

        // After next_anim has run, its fades are already under way, so only the input cleanup and
        // the final destruction follow.
        if(!nexted){
            // objs
            if(objs){
                foreach(var ps in objs.GetComponentsInChildren<ParticleSystem>()){
                    ps.Stop();
                }
            }
            MeshAlpha.StopWithWord(this);
            MeshAlpha.FadeWithoutWord(this, 0f, 0.5f);
            // Particle words get their own fade-out, while plain words fade over 0.5 seconds.
            foreach(var cword in GetComponentsInChildren<Word>()){
                if(cword.GetComponent<ParticleWord>()){
                    cword.GetComponent<ParticleWord>().FadeOut();
                }
                else{
                    cword.Fade(0f, 0.5f);
                }
            }
            MeshAlpha.StopInChildren(objs);
            MeshAlpha.FadeInChildren(objs, 0f, 1f);

            // card
            if(card){
                card.GetComponent<CardTrans>().shadow.DeleteOut(1f);
            }

            // fuwafuwa stop
            StopCoroutine("create_anim");
            StopCoroutine("card_anim");
        }

        // Removing the touch handling and every panel collider leaves no input that could start
        // another selection during the 2.5-second wait.
        Destroy(TouchSide.Attach(this));
        foreach(var menu in this.panels){
            Destroy(menu.collider);
        }

        yield return new WaitForSeconds(2.5f);

        if(objs) Destroy(objs.gameObject);
        Destroy(gameObject);
    }
}
