/*
 * Sizes a capsule trigger to the title's text mesh on its first mesh change and adds that to the
 * camera bounds. It keeps the label at the camera's rotation and pushes it forward while a
 * rigidbody at or below its z stays inside.
 */
using UnityEngine;

public class OpenSpreadObjTitle : MonoBehaviour {
	/// <summary>
	/// Keeps OnTriggerStay idle until the collider has been sized.
	/// </summary>
	bool col_init = false;
	private void Awake() {
		Word w = GetComponent<Word>();
		Word.MeshChangeFunc mesh_change = null;
		mesh_change = delegate(Word cword, Word.RedrawFlag redraw) {
			Vector3 size = cword.renderer.bounds.size;
			CapsuleCollider col = (CapsuleCollider)collider;
			col.height = size.x * 1.2f;
			col.radius = (size.y / 2) * 1.2f;
			col.center += Vector3.up * (size.y / 2);
			col_init = true;
			
			// camera bounded
			cword.meshChange -= mesh_change;
			CameraFly.Instance.AddBounds(col.bounds);
		};
		w.meshChange += mesh_change;
	}
	
	private void Update() {
		transform.eulerAngles = CameraFly.Instance.transform.eulerAngles;
	}
	
	private void OnTriggerStay(Collider col) {
		// selector range
		if (col_init && col.rigidbody) {
			if (col.rigidbody.position.z <= rigidbody.position.z) {
				transform.localPosition += Vector3.forward * Time.fixedDeltaTime;
			}
		}
	}
}
