/*
 * Builds a two-sided card mesh and attaches a CardShadow that follows the card. Make builds the
 * mesh only while the static shared_mesh is empty, and every later card reuses it. Start then
 * gives the new shadow this card, the light and the same size.
 */
using UnityEngine;

public class CardTrans : MonoBehaviour {
	public Transform vshadow;
	public Transform shadow_light;
	private static Mesh shared_mesh = null;
	Transform tshadow;

	public CardShadow shadow {
		get { return tshadow.GetComponent<CardShadow>(); }
	}

	float size = 3f;
	Vector3 lpos = Vector3.zero;
	void Start() {
		Make();
		tshadow = Instantiate(vshadow) as Transform;
		shadow.card = transform;
		shadow.light = shadow_light;
		shadow.card_size = size;
    }

	public void Make() {
		MeshHelper mh = MeshHelper.Attach(this);
		if(shared_mesh == null) {
			// Two quads scaled 0.58 by 1 times size, each using one half of the texture. The
			// second is turned 180 degrees on z to face the other way, and both are laid flat by
			// 90 degrees on x.
			mh.MultiplyMesh(2, delegate(int idx, ref Vector3 rotate, ref Vector3 pos,
				ref Vector3 scale, ref Vector2[] uvs) {
				scale = new Vector3(0.58f, 1f, 1f) * size;
				for(int i = 0; i < uvs.Length; ++i)
					uvs[i].x *= 0.5f;
				if(idx == 1)
				{
					rotate = Vector3.forward * 180;
					for(int i = 0; i < uvs.Length; ++i)
					uvs[i].x += 0.5f;
				}
				rotate += Vector3.right * 90;
			});
			shared_mesh = mh.mesh;
		}
		mh.mesh = shared_mesh;
		lpos = transform.localPosition;
	}
}
