/*
 * Draws a card's shadow as a flat mesh on the ground. The draw coroutine runs every frame, but it
 * recomputes only when the card's position has changed. It then projects each rotated card vertex
 * along the ray from the light down to the ground and sets vertex alpha from the card's height.
 * The shadow is hidden while the card is at or below MIN_Y or above the light. DeleteOut fades and
 * destroys the shadow and its card together.
 */
using UnityEngine;
using System.Collections;


public class CardShadow : MonoBehaviour {
	private const float MAX_Y = 100f;
	private const float MIN_Y = 1f;
	/// <summary>
	/// Height at which the shadow is drawn, just above y = 0.
	/// </summary>
	private const float DRAW_Y = 0.05f;

	private const float DIFF_BIAS = 0.1f;

	public Transform card;
	public Transform light;
	public float card_size = 5f;
	Vector3 light_pos = Vector3.up * 20;

	bool _visible = true;
	float delete_alpha_per = 1f;

	void Awake() {
		// Kept hidden until draw first decides visibility.
		renderer.enabled = false;
    }

	public bool visible {
		get { return _visible; }
		set { _visible = value; }
	}

	void Start() {
		StartCoroutine("draw");
	}

	IEnumerator draw() {
		MeshHelper mh = MeshHelper.Attach(this);
		mh.Scale(new Vector3(0.58f, 1, 1));
		mh.Rotate(new Vector3(-90, 0, 0));
		
		Vector3[] vecs = mh.mesh.vertices;
		Vector3[] nvecs = new Vector3[vecs.Length];
		Color[] colors = mh.mesh.colors;
		Color c = Color.white;
		Vector3 old_cpos = Vector3.zero;

		while(true) {
			if(card) {
				Vector3 cpos = card.position;
				if(cpos != old_cpos) {
					float y = cpos.y;
					if(light) {
						light_pos = light.position;
					}
					if(y <= MIN_Y || light_pos.y < y) {
						renderer.enabled = false;
					}
					else {
						cpos.y = DRAW_Y;
						transform.position = cpos;
						renderer.enabled = visible;
						// オブジェクトの回転度合
						Quaternion qut = Quaternion.Euler(card.eulerAngles);

						Vector3 center_pos = card.position;
						float light_height = light_pos.y;

						for(int ii = 0; ii < vecs.Length; ++ii) {
							// メッシュ頂点を回転させて、頂点座標を作る
							Vector3 turned_vec = qut * vecs[ii];
							Vector3 pos = center_pos + (turned_vec * card_size);
							Vector3 light_vec = Vector3.zero;
							light_vec = pos - light_pos;
							// When a vertex is level with or above the light, the vector is
							// reversed and its y forced non-zero, so the divide below never uses
							// zero.
							if(0f <= light_vec.y) {
								light_vec *= -1;
								light_vec.y = 0.00001f;
							}

							// yを倍率として用いる
							float y_bias = pos.y / -light_vec.y;
							turned_vec.y = 0;
							light_vec.y = 0;
							nvecs[ii] = (turned_vec * card_size) + (light_vec * y_bias);

							// Alpha falls with the square of the height fraction. In the same
							// example, (20-10)/20 = 0.5, squared gives 0.25, and times 0.5 gives
							// alpha 0.125, further scaled by delete_alpha_per.
							float opacity_per = (light_pos.y - pos.y) / light_height;
							opacity_per *= opacity_per;
							c.a = opacity_per * 0.5f * delete_alpha_per;
							colors[ii] = c;
						}
						mh.mesh.vertices = nvecs;
						mh.mesh.colors = colors;
					}
				}
				old_cpos = cpos;
			}

			yield return 0;
		}
	}

	public void DeleteOut(float time) {
		MeshAlpha.Fade(this, 0, time);

		// カードも一緒に消す
		if(card && card.GetComponent<Card>())
			card.GetComponent<Card>().DeleteOut(time);

		Destroy(gameObject, time);
	}


}
