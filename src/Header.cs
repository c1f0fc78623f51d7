/*
 * Singleton header showing a title and a note. Assigning a different value to either starts
 * word_anim; assigning the same value starts nothing. word_anim fades any existing text out over
 * 0.5 s and swaps in the new text. Non-empty text is held at zero opacity while wait_title is
 * true, then fades in over 0.5 s. DrawOrbs has an empty body.
 */
using UnityEngine;
using System.Collections;

public class Header : MonoBehaviour {

	public Transform vorb;
	private Transform orb_born;
	private Transform crystal_born;

	private static Header me = null;
	public static Header Instance { get { return me; } }

	private void Awake() {
		me = this;
	}

	private string _title = string.Empty;
	public string title {
		get { return _title; }
		set {
			string prev = _title;
			_title = value;
			
			if(_title != prev) {
				Word word = transform.FindChild("Title").GetComponent<Word>();
				StartCoroutine("word_anim", new object[] { word, _title });
			}
		}
	}
	
	private string _note = string.Empty;
	public string note {
		get { return _note; }
		set {
			string prev = _note;
			_note = value;
			
			if(_note != prev) {
				Word word = transform.FindChild("Note").GetComponent<Word>();
				StartCoroutine("word_anim", new object[] { word, _note });
			}
		}
	}
	
	public bool wait_title;
	
	private IEnumerator word_anim(object[] objs) {
		Word word = (Word)objs[0];
		string text = (string)objs[1];
		
		if(!string.IsNullOrEmpty(word.text)) {
			word.FadeStop();
			word.Fade(0, 0.5f);
			yield return new WaitForSeconds(0.5f);
		}
		
		word.text = text;
		if(!string.IsNullOrEmpty(text)) {
			word.opacity = 0;
			
			while(wait_title) { yield return 0; }
		
			word.Fade(1, 0.5f);
		}
	}

	
	Vector3 orb_born_lpos = Vector3.zero;
	Vector3 crystal_born_lpos = Vector3.zero;
	public void DrawOrbs(bool draw) {
	
	}
}
