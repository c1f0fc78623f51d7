/*
 * A centered menu entry for one category. Touching it tells SecondSelector to go on to that
 * category. Centering and uncentering animate the Title and Note children toward, or slightly away
 * from, their stored local positions.
 */
using UnityEngine;

public class SecondMenu : CenterMenu {
	public Category category;

	/// <summary>
	/// Starts true, so OnCenter animates on its first call only if InitPos returns true.
	/// </summary>
	private bool center_flag = true;
	
	private void Start() {
		TouchSide ts = TouchSide.Attach(this);
		ts.OnTouch(delegate(TouchSide.Event evt) {
			SecondSelector.Instance.GoNext(category);
			return true;
		});
	}

	public override void OnCenter() {
		// InitPos is always called first. Animation runs when it returns true or when the entry
		// was uncentered before.
		if (InitPos() || !center_flag) {
			// front card to image
			SecondSelector.Instance.ChangeFrontTexture(category.image);
			
			MeshAlpha.StopWithWord(this);
			MeshAlpha.FadeWithWord(transform.FindChild("Title"), 1f, 1);
			
			iTween.MoveTo(transform.FindChild("Title").gameObject, iTween.Hash(
				"position", init_lposes["Title"],
				"islocal", true,
				"time", 1f,
				"easetype", iTween.EaseType.easeOutSine
			));
			
			transform.FindChild("Note").GetComponent<Word>().opacity = 1;
			// The ParticleWord effect is stopped and then added fresh each time the entry is
			// centered.
			ParticleWord.StopAndReMesh(transform.FindChild("Note"));
			transform.FindChild("Note").gameObject.AddComponent<ParticleWord>();
			iTween.MoveTo(transform.FindChild("Note").gameObject, iTween.Hash(
				"position", init_lposes["Note"],
				"islocal", true,
				"delay", 0.5f,
				"time", 1.5f,
				"easetype", iTween.EaseType.easeOutSine
			));
		}
		center_flag = true;
	}
	public override void OnUnCenter() {
		// Animates when InitPos returns true or when the entry was centered before. Title sinks
		// 0.1 and Note rises 0.05 from their stored positions.
		if (InitPos() || center_flag) {
			MeshAlpha.StopWithWord(this);
			MeshAlpha.FadeWithWord(transform.FindChild("Title"), 0.5f, 0.5f);
			
			iTween.MoveTo(transform.FindChild("Title").gameObject, iTween.Hash(
				"position", init_lposes["Title"] - Vector3.up * 0.1f,
				"islocal", true,
				"delay", 0.3f,
				"time", 0.5f,
				"easetype", iTween.EaseType.easeOutSine
			));
			
			// Falls back to a plain fade when the particle fade-out is not possible.
			if (!ParticleWord.FadeOutAndReMesh(transform.FindChild("Note"))) {
				MeshAlpha.FadeWithWord(transform.FindChild("Note"), 0, 0.5f);
			}
			iTween.MoveTo(transform.FindChild("Note").gameObject, iTween.Hash(
				"position", init_lposes["Note"] + Vector3.up * 0.05f,
				"islocal", true,
				"time", 0.5f,
				"easetype", iTween.EaseType.easeOutSine
			));
		}
		center_flag = false;
	}
}
