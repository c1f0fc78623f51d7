/*
 * Base menu item whose title and note words are filled from a ResourceHash. Make sets both texts
 * at zero opacity. Start then raises every child renderer's sorting order, forwards touches to the
 * HSelector two levels up, and a frame later fades every child word in. EndAnim fades the
 * non-empty words out, working from the top of the screen down. size and center report the
 * BoxCollider's x and y.
 */
using UnityEngine;
using System.Collections;

public class HMenu : MonoBehaviour {

	public ResourceHash hash;

	protected Word title_word;
	protected Word note_word;
	/// <summary>
	/// This works only while the menu sits exactly two levels below its HSelector.
	/// </summary>
	protected HSelector selector { get { return transform.parent.parent.GetComponent<HSelector>(); } }

	public virtual Vector2 size {
		get {
			return new Vector2(((BoxCollider)collider).size.x, ((BoxCollider)collider).size.y);
		}
	}
	public virtual Vector2 center {
		get {
			return new Vector2(((BoxCollider)collider).center.x, ((BoxCollider)collider).center.y);
		}
	}

	public virtual bool maked {get { return true; }}
	
	void Start() {
		StartCoroutine("start_anim");
		foreach(var renderer in GetComponentsInChildren<Renderer>()) {
			renderer.sortingOrder ++;
		}
		var touch = TouchSide.Attach(this);
		touch.OnTouch((TouchSide.Event evt) => {
			selector.OnTouch(this);
			return true;
		});
	}

	protected virtual IEnumerator start_anim() {
		yield return 0;
		// Make leaves the words transparent; they fade in as EndAnim fades them out.
		foreach(var word in GetComponentsInChildren<Word>()) {
			word.Fade(1.0f, 0.5f);
		}
	}

	public virtual void Make () {
		var title = transform.FindChild("Title");
		if(title) title_word = title.GetComponent<Word>();
		var note = transform.FindChild("Note");
		if(note) note_word = note.GetComponent<Word>();

		if(title_word) {
			title_word.text = hash["title"];
			title_word.opacity = 0;
		}
		if(note_word) {
			note_word.text = hash["note"];
			note_word.opacity = 0;
		}
	}

	public virtual void EndAnim() {
		var words = new System.Collections.Generic.List<Word>();
		foreach(var word in GetComponentsInChildren<Word>())
			words.Add(word);
		// Sorts by world y in descending order, so the fades are started from the topmost word
		// down.
		words.Sort((Word x, Word y) => {
			if(x.transform.position.y == y.transform.position.y) return 0;
			return x.transform.position.y > y.transform.position.y ? -1 : 1;
		});
		foreach(var word in words) {
			// Empty words are skipped. Words with a ParticleWord use its FadeOut instead of an
			// opacity fade.
			if(string.IsNullOrEmpty(word.text)) continue;
			if(word.GetComponent<ParticleWord>()) {
				word.GetComponent<ParticleWord>().FadeOut();
			} else {
				word.FadeStop();
				word.Fade(0.0f, 0.5f);
			}
		}
	}


}
