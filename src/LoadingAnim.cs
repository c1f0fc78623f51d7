/*
 * Plays a looping sprite-strip animation on a quad kept just in front of the main camera, sorted
 * 300 above a renderer found under its parent.
 */
using UnityEngine;

public class LoadingAnim : MonoBehaviour {
	float start_timer;
	int cnt = 0;
	// Use this for initialization
	void Start () {
		start_timer = Time.realtimeSinceStartup;
		renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		FitPosition();
		if(cnt++==4) renderer.enabled = true;
		
		float t = Time.realtimeSinceStartup - start_timer;
		
		Vector2 scale = renderer.material.mainTextureScale;
		Vector2 offset = renderer.material.mainTextureOffset;
		// The strip holds 1/scale.x frames; with scale.x 0.125 that is 8, and the whole strip
		// plays once per real-time second.
		int frames = Mathf.RoundToInt(1f / scale.x);
		int frame = (int)(t*frames) % frames;
		offset.x = scale.x * frame;
		renderer.material.mainTextureOffset = offset;
		
		Renderer pr = transform.parent.GetComponentInChildren<Renderer>();
		renderer.sortingOrder = pr.sortingOrder + 300;
	}
	void FitPosition() {
		Transform t = transform.parent;
		// Sets the pose in camera space, 1.1 near-clip distances ahead, then restores the old
		// parent, which keeps the world pose.
		transform.parent = Camera.main.transform;
		transform.localPosition = Vector3.forward * Camera.main.nearClipPlane * 1.1f;
		transform.localScale = Vector3.one * 0.03f;
		transform.localEulerAngles = Vector3.zero;
		transform.parent = t;
	}
}
