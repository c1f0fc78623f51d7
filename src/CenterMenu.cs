/*
 * Base for a centred menu panel with a title and a note. Make sets both texts and hides them, and
 * StartAnim reveals the title and then the note with particle effects. InitPos lets subclasses
 * capture child rest positions once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CenterMenu : MenuPanel {
	public string title;
	public string note;
	protected Dictionary<string, Vector3> init_lposes;
	protected Vector3 note_size = Vector3.zero;

	public virtual void Make() {
		Word tword = transform.Find("Title").GetComponent<Word>();
		tword.text = title;
		tword.opacity = 0;
		tword = transform.FindChild("Note").GetComponent<Word>();
		tword.opacity = 0;

		Word.MeshChangeFunc mesh_change = null;
		// The handler removes itself after its first call, so note_size holds the bounds from the
		// first mesh change after this point.
		mesh_change = delegate(Word cword, Word.RedrawFlag redraw) {
			note_size = cword.renderer.bounds.size;
			cword.meshChange -= mesh_change;
		};
		tword.meshChange += mesh_change;
		tword.text = note;
	}
	
	public virtual void StartAnim() {
		StartCoroutine("start_anim");
	}
	
	IEnumerator start_anim() {
		Word word = transform.Find("Title").GetComponent<Word>();
		word.opacity = 1f;
		word.gameObject.AddComponent<ParticleWord>();

		word = transform.Find("Note").GetComponent<Word>();
		yield return new WaitForSeconds(0.5f);
		word.Fade(1, 0f);
		word.gameObject.AddComponent<ParticleWord>();
	}
	
	/// <summary>
	/// Records each child's local position by name, only on the first call, which is the only call
	/// that returns true. A later child with a duplicate name overwrites the earlier one.
	/// </summary>
	protected bool InitPos() {
		if(init_lposes == null) {
			init_lposes = new Dictionary<string, Vector3>();
			for(int i=0;  i < transform.childCount; ++i) {
				Transform t = transform.GetChild(i);
				init_lposes[t.name] = t.localPosition;
			}
			return true;
		}
		return false;
	}
}
