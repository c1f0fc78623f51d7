/*
 * Oscillates rotation, position and light intensity. Each frame adds cos(t*s)*a*s*dt, the
 * per-frame change of a*sin(s*t), so every axis swings by amplitude a around its start. For
 * example, move_distance.y 0.5 with speed 2 keeps y within ±0.5 over a period of π seconds. A
 * channel is skipped only when its speed or amplitude vector is wholly zero.
 */
using UnityEngine;

public class LightMover : MonoBehaviour {

	public Vector3 euler_speed;
	public Vector3 euler_angle;
	public Vector3 move_speed;
	public Vector3 move_distance;
	public float light_speed;
	public float light_intensity;
	
	private float timer;
	
	private void Update() {
		if(euler_speed != Vector3.zero && euler_angle != Vector3.zero) {
			transform.localEulerAngles += new Vector3(
				Mathf.Cos(timer * euler_speed.x) * euler_angle.x * Time.deltaTime * euler_speed.x,
				Mathf.Cos(timer * euler_speed.y) * euler_angle.y * Time.deltaTime * euler_speed.y,
				Mathf.Cos(timer * euler_speed.z) * euler_angle.z * Time.deltaTime * euler_speed.z
			);
		}
		
		if(move_speed != Vector3.zero && move_distance != Vector3.zero) {
			transform.localPosition += new Vector3(
				Mathf.Cos(timer * move_speed.x) * move_distance.x * Time.deltaTime * move_speed.x,
				Mathf.Cos(timer * move_speed.y) * move_distance.y * Time.deltaTime * move_speed.y,
				Mathf.Cos(timer * move_speed.z) * move_distance.z * Time.deltaTime * move_speed.z
			);
		}
		
		if(light_speed != 0 && light_intensity != 0) {
			light.intensity += Mathf.Cos(timer * light_speed) * light_intensity * light_speed * Time.deltaTime;
		}
		
		// timer advances after the offsets are applied, so the first frame uses cos(0) = 1.
		timer += Time.deltaTime;
	}
}
