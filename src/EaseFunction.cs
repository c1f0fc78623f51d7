/*
 * Animates a float from start_val to end_val over max_time seconds along an iTween easing curve.
 * It passes each value to a callback once per frame from a component added to the given object.
 * That component removes itself when the animation finishes or is stopped.
 */
using UnityEngine;
using System.Collections;

public class EaseFunction : MonoBehaviour {
	
	public delegate void EaseCallback(float val);
	
	public static EaseFunction Ease(Component comp, EaseCallback func, float start_val, float end_val, float max_time, iTween.EaseType ease_type)
	{
		var ease = comp.gameObject.AddComponent<EaseFunction>();
		ease.Go(func, start_val, end_val, max_time, ease_type);
		return ease;
	}
	
	private void Go(EaseCallback func, float start_val, float end_val, float max_time, iTween.EaseType ease_type)
	{
		// The coroutine is started by its string name so that Stop can end it by the same name.
		StartCoroutine("ease_value", new object[]{func, start_val, end_val, max_time, ease_type});
	}
	
	private IEnumerator ease_value(object[] vals)
	{
		EaseCallback func = (EaseCallback)vals[0];
		float timer = 0.0f;
		float start_val = (float)vals[1];
		float end_val = (float)vals[2];
		float max_time = (float)vals[3];
		iTween.EaseType ease_type = (iTween.EaseType)vals[4];
		
		while(true){
			float val = iTween.GetEasingFunction(ease_type).Invoke(start_val, end_val, timer / max_time);
			func(val);

			// Because timer is clamped to max_time, the last callback receives the value at the
			// curve's end. For example, with max_time 1 the final call uses timer 1.
			if (max_time <= timer) {
				break;
			}
			yield return 0;
			timer += Time.deltaTime;
			if (max_time < timer) {
				timer = max_time;
			}
		}
		
		Destroy(this);
	}
	
	public void Stop()
	{
		StopCoroutine("ease_value");
		Destroy(this);
	}
}
