/*
 * Drives the menu scene. One second after Start it shows the MenuUI. GoAnim dims every child
 * MenuObj's light, then flies the main camera along a three-point path to the chosen menu's CPos
 * child while a shared look target slides to the menu. After two seconds the chosen menu's light
 * fades up and CameraFly's floating motion is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuObjs : MonoBehaviour {
	private static MenuObjs me = null;
	
	public static MenuObjs Instance {
		get {
			return me;
		}
	}
	
	void Awake() {
		me = this;
	}

	// Use this for initialization
	void Start () {
		Init();
	}
	
	public void Init () {
		StartCoroutine("start_anim");
	}
	
	protected IEnumerator start_anim() {
		yield return new WaitForSeconds(1.0f);
		
		MenuUI.Instance.gameObject.SetActive(true);
		
		yield break;
	}
	
	public void GoAnim(string menu_id) {
		foreach(MenuObj obj in GetComponentsInChildren<MenuObj>()) {
			obj.LightAnim(null,0.5f,0,iTween.EaseType.linear);
		}
		
		
		StopCoroutine("go_anim");
		StartCoroutine("go_anim",menu_id);
	}
	
	
	private Transform camera_target;
	
	protected IEnumerator go_anim(string menu_id) {
		// The look target is created only on the first call, so its absence marks the first
		// flight, which gets no random vertical offset.
		bool first = null==camera_target;
		
		Transform tmenu = transform.FindChild("Menu"+menu_id);
		Transform tpos = tmenu.FindChild("CPos");
		
		List<Vector3> poses = new List<Vector3>();
		
		Vector3 now_pos = Camera.main.transform.position;
		Vector3 end_pos = tpos.position;
		
		poses.Add(now_pos);
		Vector3 camera_vec = (Quaternion.Euler(Camera.main.transform.eulerAngles)
			*Vector3.forward);
		Vector3 cpos_vec = (Quaternion.Euler(tpos.eulerAngles)
			*Vector3.forward);
		// The middle point starts halfway between camera and CPos. It is shifted against the
		// average of both forward directions, scaled by a quarter of the distance. After the first
		// flight it is also raised by up to a tenth of the distance; for example, a 20-unit trip
		// is shifted by up to 5 and raised by up to 2.
		Vector3 middle_pos = now_pos
			+ (end_pos - now_pos) / 2
			- ((camera_vec+cpos_vec)/2) * (end_pos - now_pos).magnitude / 4
			// 初回はゆれ無し
			+ Vector3.up * (first?0:Random.Range(0.0f,(end_pos - now_pos).magnitude/10))
			;
		poses.Add(middle_pos);
		poses.Add(end_pos);
		iTween.Stop(Camera.main.gameObject);
		iTween.MoveTo(Camera.main.gameObject,
			iTween.Hash("path", poses.ToArray(),
			"delay", 0.0f, "time", 2.0f, "easetype", iTween.EaseType.easeOutSine));
		
		if(!camera_target) {
			GameObject go = new GameObject();
			
			camera_target = go.transform;
			camera_target.parent = transform;
			camera_target.localPosition = tmenu.localPosition;
			Vector3 pos = camera_target.position;
			pos.y = tpos.position.y;
			camera_target.position = pos;
		}
		iTween.MoveTo(camera_target.gameObject,
			iTween.Hash("position", tmenu.position,
			"delay", 0.0f, "time", 2.5f, "easetype", iTween.EaseType.easeOutSine));
		CameraFly.Instance.look_target = camera_target;
		
		yield return new WaitForSeconds(2f);
		
		tmenu.GetComponent<MenuObj>().LightAnim(null,2.0f,8.0f,iTween.EaseType.easeInQuad);
		CameraFly.Instance.floating_distance = Vector3.right * 0.1f + Vector3.up * 0.2f;
		CameraFly.Instance.floating_speed = new Vector3(0.5f,1.0f,0);
		
		
	}

	public void EndAnim() {
		Destroy(gameObject);
	}
}
