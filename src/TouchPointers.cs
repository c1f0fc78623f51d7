/*
 * On each left-click or touch, places a copy of vpointer just beyond the near clip plane under the
 * pointer, as a child here, for one second.
 */
using UnityEngine;

public class TouchPointers : MonoBehaviour {

	public Transform vpointer;
	
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButtonDown(0)) {
			Vector3 v = Input.mousePosition;
			v.z = Camera.main.nearClipPlane * 1.01f;
			v = Camera.main.ScreenToWorldPoint(v);
			Transform t = (Transform)Instantiate(vpointer);
			t.parent = this.transform;
			t.position = v;
			t.localEulerAngles = Vector3.zero;
			Destroy(t.gameObject, 1);
		}
	}
}
