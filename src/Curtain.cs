/*
 * Reshapes a child InteractiveCloth's mesh into a zigzag ribbon at startup, then pushes the cloth
 * away from the camera wherever a touch ray hits this object's collider.
 */
using UnityEngine;

public class Curtain : MonoBehaviour {

	InteractiveCloth cloth;
	MeshCollider cloth_collider;


	void Start () {
		cloth = GetComponentInChildren<InteractiveCloth>();

		// Make V shape ribbon
		Mesh mesh = new Mesh();
		MeshHelper.Copy( cloth.mesh, mesh );

		Vector3[] vers = mesh.vertices;
		Bounds bound = mesh.bounds;
		float left_pos = bound.min.x;
		float width = bound.max.x - bound.min.x;
		float split_width = width / 10;
		
		for (int i =0;i < vers.Length;++i) {
			Vector3 ver = vers[i];
			// Vertices fall into columns one tenth of the mesh width apart, and even-numbered
			// columns are raised by 0.5; e.g. with width 10, an x offset of 2.4 rounds to 2 and is
			// raised, while 3.4 rounds to 3 and is not. Every x is then halved.
			if( Mathf.RoundToInt((ver.x-left_pos) / split_width)%2 == 0) {
				vers[i].y += 0.5f;
			}
			vers[i].x *= 0.5f;
		}

		mesh.vertices = vers;
		mesh.RecalculateNormals();
		cloth.mesh = mesh;
	}
	

	void Update () {
		bool is_flick = false;

		foreach( Touch touch in Input.touches ) {
			// Once any touch in this frame is past Began, is_flick stays true for it and for every
			// later touch, which then get a fixed impulse instead of a frame-scaled velocity
			// change.
			if(touch.phase != TouchPhase.Began) is_flick = true;
			Vector2 pos = touch.position;
			Ray ray = Camera.main.ScreenPointToRay(pos);
			RaycastHit hit = new RaycastHit();
			if ( collider.Raycast(ray, out hit, 20.0f) ){
				if(is_flick) {
					cloth.AddForceAtPosition (Vector3.forward * 100, hit.point, 0.5f, ForceMode.Impulse);
				} else {
					cloth.AddForceAtPosition (Vector3.forward * 200 * Time.deltaTime, hit.point, 0.5f, ForceMode.VelocityChange);
				}
			}
		}

	}
}
