/*
 * Runs the title-screen intro. Start turns on sun shafts on the fly camera, hides the "Start"
 * child and begins a frame-rate check; if the measured rate is under 20 fps, Floor's highSpec flag
 * is cleared. The check then starts the opening animation, which opens the curtains, moves the
 * shine, camera and title with iTween, bursts particles from the back light, and advances
 * StepDirector's step. It then ramps bloom, fades the child lights, and destroys this object after
 * three seconds.
 */
using UnityEngine;
using System.Collections;

public class Titles : MonoBehaviour {
  private bool started;

  private void Start () {
    SunShafts ss = CameraFly.Instance.GetComponent<SunShafts>();
    ss.enabled = true;
    
    Transform start = transform.FindChild("Start");
    start.gameObject.SetActive(false);

    StartCoroutine("check_framerate");
  }

  private IEnumerator check_framerate() {
    int ii=0;
    // Waits ten frames before timing, so the measurement begins after the first frames.
    while(ii<10) {
      yield return 0;
      ii++;
    }
    
    float timer = 0.0f;
    int cnt = 0;
    while(true) {
      yield return 0;
      timer += Time.deltaTime;
      cnt ++;
      if(cnt > 10){
        // The loop exits when cnt reaches 11, so this is 11 divided by the elapsed time; 11 frames
        // in 0.55 s gives 20 fps, which keeps highSpec.
        float framerate = 1.0f/(timer/cnt);
        if(framerate < 20.0f) {
          Floor.Instance.highSpec = false;
        }
        Debug.Log("FrameRate:"+framerate);

        StartCoroutine("start_anim");
        break;
      }
    }
  }

  private IEnumerator start_anim() {
    started = true;
    {// curtains
      Curtain[] curtains = GetComponentsInChildren<Curtain>();
      foreach(Curtain curtain in curtains) {
        // Curtains with negative local x move and blow further left, the others right, by 0.5
        // units over 2 s after a 2 s delay.
        int vec=curtain.transform.localPosition.x<0?-1:1;
        iTween.MoveBy(curtain.gameObject, iTween.Hash("x", 0.5f*vec, "delay",2.0f, "time", 2.0f, "islocal", true,"easetype", iTween.EaseType.easeInOutQuart));
        InteractiveCloth ic = curtain.GetComponentInChildren<InteractiveCloth>();
        ic.externalAcceleration += (Vector3.right*6*vec+Vector3.forward*-3);
      }
    }
    {// shine
      Transform ss = transform.FindChild("SunShaftsShine");
      iTween.MoveTo(ss.gameObject, iTween.Hash("y", 2, "time", 1.7f, "islocal", true,"easetype", iTween.EaseType.easeOutBack));
    }

    iTween.MoveBy(Camera.main.gameObject, iTween.Hash("z", 6, "delay",1.5f, "time", 0.5f, "islocal", true,"easetype", iTween.EaseType.easeOutQuad));

    Transform title = transform.FindChild("Title");
    iTween.MoveTo(title.gameObject, iTween.Hash("z", -4, "delay",0.0f, "time", 3.0f, "islocal", true,"easetype", iTween.EaseType.easeOutQuad));


    yield return new WaitForSeconds(0.4f);
    {// shine
      Transform ss = transform.FindChild("SunShaftsShine");
      // The first shine tween takes 1.7 s; this one starts after a 0.4 s wait plus a 1.0 s delay,
      // and brings the shine back to y 0.
      iTween.MoveTo(ss.gameObject, iTween.Hash("y", 0, "delay", 1.0f, "time", 1.7f, "islocal", true,"easetype", iTween.EaseType.easeOutBack));
    }

    StartCoroutine("emit_back_anim");

    yield return new WaitForSeconds(2.0f);
    {

      SunShafts ss = Camera.main.GetComponent<SunShafts>();
      GameObject.Destroy(ss);
      yield return 0;

      GameObject.Destroy(transform.FindChild("TitleBackFrare").gameObject);

      StepDirector sd = StepDirector.Instance;
      // Advances to the next step; if new info exists, the step is replaced with Information one
      // frame later.
      sd.step++;      

      if(InformationHSelector.CheckNewInfo()){
        yield return 0;
        StepDirector.Instance.step = StepDirector.Step.Information;
      }
      
      {
        BloomAndLensFlares blf = Camera.main.GetComponent<BloomAndLensFlares>();
        blf.enabled = true;
        // Eases the bloom threshold linearly from 1.0 to 0.42 over 3 s, the same duration as the
        // light fades below.
        EaseFunction.Ease(this, delegate(float val) {
          blf.bloomThreshhold = val;
        }, 1.0f, 0.42f, 3.0f, iTween.EaseType.linear);
      }

      Light[] lights = GetComponentsInChildren<Light>();
      foreach(Light clight in lights) {
        FadeOutLight(clight);
      }
      yield return new WaitForSeconds(3.0f);

      GameObject.Destroy(gameObject);
    }
  }

  private void FadeOutLight(Light clight) {
    EaseFunction.Ease(this, delegate(float val) {
        clight.intensity = val;
    }, clight.intensity, 0.0f, 3.0f, iTween.EaseType.easeOutQuad);
  }

  /// <summary>
  /// Stops any running back_color_anim first, so only one drives the background colour, and returns
  /// the new coroutine so a caller can yield on it.
  /// </summary>
  Coroutine BackColorAnim(float max_time, float cr, iTween.EaseType ease_type) {
    StopCoroutine("back_color_anim");
    return StartCoroutine("back_color_anim", new object[] {max_time, cr, ease_type});
  }
  
  private IEnumerator emit_back_anim() {
    Transform ttb = transform.FindChild("TitleBackLight");
    iTween.MoveBy(ttb.gameObject, iTween.Hash("y", 0, "z",-3.0f, "delay", 0.3f, "time", 1.5f, "islocal", true,"easetype", iTween.EaseType.easeInQuad));

    ParticleSystem ps = ttb.GetComponent<ParticleSystem>();

    float timer = 0.0f;
    int old_emit = 0;
    float vol = 0.0f;
    while(true){
      timer += Time.deltaTime;
      vol += Time.deltaTime*10.0f;
      {
        // Because vol grows by 10 per second, the total is about 10·t², so the loop passes 40
        // particles after roughly 2 s; each frame emits only the increase.
        int emit = Mathf.RoundToInt(timer*vol);
        if(0 < emit-old_emit) {
          ps.Emit(emit-old_emit);
        }
        old_emit = emit;
      }
      if(40<old_emit) {
        break;
      }
      yield return 0;
    }
    ps.Stop();
  }
  
  private IEnumerator back_color_anim(object[] vals) {
    float timer = 0.0f;
    float max_time = (float)vals[0];
    float init_r = Camera.main.backgroundColor.r;
    while(true){
      timer += Time.deltaTime;
      
      iTween.EasingFunction efunc = iTween.GetEasingFunction((iTween.EaseType)vals[2]);
      float cf = efunc.Invoke(init_r, (float)vals[1], timer/max_time);
      Camera.main.backgroundColor = new Color(cf,cf,cf,0);
      
      if(max_time <= timer){
        break;
      }
      yield return 0;
    }
    Camera.main.backgroundColor = new Color((float)vals[1], (float)vals[1], (float)vals[1], 0);
  }
}
