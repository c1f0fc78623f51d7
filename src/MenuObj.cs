/*
 * Fades a child spotlight's intensity to a target over time in a named coroutine, restarting any
 * fade already running on this object.
 */
using UnityEngine;
using System.Collections;

public class MenuObj : MonoBehaviour {
	public Coroutine LightAnim(Transform tlight,float max_time,float cr,iTween.EaseType ease_type) {
		StopCoroutine("spot_light_anim");
		
		// tlight が null の場合には、"Spotlight" を抽出する
		if(!tlight) tlight = transform.FindChild("Spotlight");
		
		return StartCoroutine("spot_light_anim",new object[]{tlight,max_time,cr,ease_type});
		
	}
	
	protected IEnumerator spot_light_anim(object[] vals) {
		Transform tspot_light = (Transform)vals[0];
		
		if(!tspot_light) yield break;
		
		Light spot_light = tspot_light.light;
		
		float timer = 0;
		float max_time = (float)vals[1];
		float cf_end = (float)vals[2];
		
		// The light is switched on only for a positive target, and switched off only when the
		// target is exactly zero once the fade ends.
		if(0<cf_end) spot_light.enabled = true;
		float init_intensity = spot_light.intensity;
		while(true) {
			timer += Time.deltaTime;
			iTween.EasingFunction efunc = iTween.GetEasingFunction((iTween.EaseType)vals[3]);
			
			float cf = cf_end;
			// With max_time zero, the intensity jumps straight to the target and the loop ends on
			// its first frame, since timer is already past zero.
			if(max_time!=0) {
				cf = efunc(init_intensity,cf_end,timer/max_time);
			}
			spot_light.intensity = cf;
			
			if(max_time<=timer) {
				if(cf_end==0) spot_light.enabled = false;
				break;
			}
			
			yield return 0;
		}
		
		yield break;
	}
}
