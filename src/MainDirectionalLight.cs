/*
 * Tilts the scene light by mode. Awake records the starting local rotation and registers the
 * singleton. ChangeMode stops any running tween, then eases the X angle to 20 or 35 degrees over
 * one second, or back to the recorded rotation for any other mode.
 */
using UnityEngine;

public class MainDirectionalLight : MonoBehaviour {
	private static MainDirectionalLight me = null;
	
	public static MainDirectionalLight Instance {
		get {
			return me;
		}
	}
	
	// Use this for initialization
	void Awake () {
		local_euler = transform.localEulerAngles;
		me = this;
	}
	
	private Vector3 local_euler;
	
	public void ChangeMode(int mode) {
		// Starts from the recorded rotation, so only X changes and Y and Z stay as captured in
		// Awake.
		Vector3 euler = local_euler;
		switch (mode) {
			case 1:
				euler.x = 20;
				iTween.Stop(gameObject);
				iTween.RotateTo(gameObject, iTween.Hash(
					"rotation", euler, "islocal", true,
					"time", 1.0f, "easetype", iTween.EaseType.easeOutQuad
					));
				break;
			case 2:
				euler.x = 35;
				iTween.Stop(gameObject);
				iTween.RotateTo(gameObject, iTween.Hash(
					"rotation", euler, "islocal", true,
					"time", 1.0f, "easetype", iTween.EaseType.easeOutQuad
					));
				break;
			default:
				iTween.Stop(gameObject);
				iTween.RotateTo(gameObject, iTween.Hash(
					"rotation", local_euler, "islocal", true,
					"time", 1.0f, "easetype", iTween.EaseType.easeOutQuad
					));
				break;
		}
	}
}
