/*
 * Fades the intensity of this object's light, with a singleton Instance and Attach to get or add
 * the component. Fade destroys any running ease, then either sets the intensity at once when time
 * <= 0 or eases from the current value with easeOutQuad. FadeIn saves the current intensity,
 * zeroes it and fades back up. FadeDestroy fades to 0 and destroys the object after the same time.
 */
using UnityEngine;

public class LightFly : MonoBehaviour {

	private static LightFly me = null;
	public static LightFly Instance { get { return me; } }
	private void Awake() {
		me = this;
	}
	
	public static LightFly Attach(Component comp) {
		LightFly lf = comp.GetComponent<LightFly>();
		if(!lf) {
			lf = comp.gameObject.AddComponent<LightFly>();
		}
		return lf;
	}

	private EaseFunction fade_func;
	
	public void FadeIn(float time) {
		float intensity = light.intensity;
		Fade(0, 0);
		Fade(time, intensity);
	}
	
	public void FadeDestroy(float time) {
		Fade(time, 0);
		Destroy(gameObject, time);
	}
	
	public void Fade(float time, float intensity) {
		if(fade_func) { Destroy(fade_func); }
		if(time <= 0) {
			light.intensity = intensity;
			return;
		}
	
		fade_func = EaseFunction.Ease(this, delegate(float val) {
			light.intensity = val;
		}, light.intensity, intensity, time, iTween.EaseType.easeOutQuad);
	}
}
