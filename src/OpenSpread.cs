using UnityEngine;
using System.Collections;

public class OpenSpread : Selector {
	public Transform vobj;
	
	protected Transform tlight;
	
	protected Vector3 diff_card = SpreadPlace.diff_card * 5;

	private static OpenSpread me = null;
	public static OpenSpread Instance {
		get {
			return me;
		}
	}
	private void Awake() {
		me = this;
	}

	// camera position
	protected float camera_y {
		get {
			return 20;
		}
	}

	private void Start() {
		tlight = transform.FindChild("OpenSpreadSpotlight");
		// spot light
		LightFly.Attach(tlight).FadeIn(1);
		
		StartCoroutine("start_anim");
	}
	
	public override void EndAnim() {
		LightFly.Attach(tlight).FadeDestroy(0.5f);
		MeshAlpha.FadeWithWord(this, 0, 0.5f);

		// end
		StartCoroutine("end_wait");
	}
	
	private IEnumerator end_wait() {
		yield return new WaitForSeconds(0.5f);
		
		Destroy(gameObject);
	}
}
