/*
 * Hides child meshes at once and fades them in after one second. EndAnim stops running fades and
 * fades the children out over half a second.
 */
using UnityEngine;
using System.Collections;

public class ScrollBorder : MonoBehaviour {
	private IEnumerator Start() {
		MeshAlpha.FadeInChildren(transform, 0, 0);
		yield return new WaitForSeconds(1f);
		MeshAlpha.FadeInChildren(transform, 1, 0.5f);
	}
	
	public void EndAnim() {
		StartCoroutine("end_anim");
	}
	private IEnumerator end_anim() {
		MeshAlpha.StopInChildren(transform);
		MeshAlpha.FadeInChildren(transform, 0, 0.5f);
		yield break;
	}
}
