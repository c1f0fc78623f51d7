/*
 * Adds queue to the renderer's sorting order once, on Awake.
 */
using UnityEngine;

public class Masked : MonoBehaviour {
	public int queue = 3000;
	
	void Awake() {
		renderer.sortingOrder += queue;
	}
}
