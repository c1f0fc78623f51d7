/*
 * Fades a renderer's _TintColor alpha through a per-renderer MaterialPropertyBlock, leaving the
 * shared material unchanged. Start hides the object, then eases its alpha up to the material's
 * value over one second. FadeOut eases from the material's alpha down to zero over the given time.
 */
using UnityEngine;

public class TintFade : MonoBehaviour {
	void Start () {
		Renderer rend = renderer;
		Color color = rend.sharedMaterial.GetColor("_TintColor");
		Color nc = color;
		nc.a = 0;
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		mpb.AddColor("_TintColor", nc);
		rend.SetPropertyBlock(mpb);

		EaseFunction.Ease(rend, (val) => {
			nc.a = val;
			mpb = new MaterialPropertyBlock();
			mpb.AddColor("_TintColor", nc);
			rend.SetPropertyBlock(mpb);
		}, 0, color.a, 1, iTween.EaseType.easeOutQuad);
	}

	/// <summary>
	/// Starts from the material's alpha rather than the block's current value, so calling it mid
	/// fade-in jumps to full tint first.
	/// </summary>
	public void FadeOut(float time) {
		Renderer rend = renderer;
		Color color = rend.sharedMaterial.GetColor("_TintColor");
		Color nc = color;
		MaterialPropertyBlock mpb = new MaterialPropertyBlock();
		mpb.AddColor("_TintColor", nc);
		rend.SetPropertyBlock(mpb);
		
		EaseFunction.Ease(rend, (val) => {
			nc.a = val;
			mpb = new MaterialPropertyBlock();
			mpb.AddColor("_TintColor", nc);
			rend.SetPropertyBlock(mpb);
		}, color.a, 0, time, iTween.EaseType.easeOutQuad);
	}
}
