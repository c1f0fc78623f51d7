/*
 * Shows a dialog with a note and up to two buttons that fade in, run caller-supplied handlers when
 * touched, and then fade out and destroy the object. Callers set titles and handlers through
 * OnSubmit and OnCancel. Update shows only the buttons whose title is non-empty and lays them out
 * around the centre. A handler that returns false keeps the dialog open. end_flag makes later
 * touches do nothing once closing has begun. Instance refers to whichever dialog ran Awake last.
 */
using UnityEngine;
using System.Collections;

public class Dialog : MonoBehaviour {

	private static Dialog me = null;
	public static Dialog Instance {get{return me;}}
	void Awake() { me = this;}

	public string text;
	private string submit_title;
	private string cancel_title;

	private OnButton on_submit;
	private OnButton on_cancel;

	Word submit_word;
	Word cancel_word;
	private Vector3 submit_lpos=Vector3.zero;

	void Start() {
		submit_word = transform.FindChild("SubmitButton").GetComponent<Word>();
		cancel_word = transform.FindChild("CancelButton").GetComponent<Word>();
		submit_lpos = submit_word.transform.localPosition;
		var submit_ts = TouchSide.Attach(submit_word);
		// Touches after EndAnim are ignored. With no handler set, fin stays true, so the dialog
		// closes.
		submit_ts.OnTouch((TouchSide.Event evt)=>{
			if(end_flag) { return false; }
			bool fin=true;
			if(on_submit != null) fin = on_submit();
			if(fin) EndAnim();
			return true;
		});
		var cancel_ts = TouchSide.Attach(cancel_word);
		cancel_ts.OnTouch((TouchSide.Event evt)=>{
			if(end_flag) { return false;}
			bool fin=true;
			if(on_cancel != null) fin = on_cancel();
			if(fin) EndAnim();
			return true;
		});

		StartCoroutine("start_anim");
	}

	IEnumerator start_anim() {
		var note_word = transform.FindChild("Note").GetComponent<Word>();
		note_word.text = text;

		note_word.opacity = 0.0f;
		note_word.Fade(1.0f, 1.0f);
		submit_word.opacity = 0.0f;
		submit_word.Fade(1.0f, 1.0f);
		cancel_word.opacity = 0.0f;
		cancel_word.Fade(1.0f, 1.0f);

		// Sets the meshes fully transparent at once, then fades them in over 0.3 seconds.
		MeshAlpha.FadeWithoutWord(this, 0.0f, 0.0f);
		MeshAlpha.FadeWithoutWord(this, 1.0f, 0.3f);
		yield break;
	}

	public delegate bool OnButton();
	public void OnSubmit(string title, OnButton func) {
		submit_title = title; on_submit = func;
	}
	public void OnCancel(string title, OnButton func = null) {
		cancel_title = title; on_cancel = func;
	}


	void Update() {
		int show_button_cnt = 0;

		if(!string.IsNullOrEmpty(submit_title)) {
			submit_word.text = submit_title; show_button_cnt++;
			if( ! submit_word.gameObject.activeSelf) submit_word.gameObject.SetActive(true);
		} else {
			if(submit_word.gameObject.activeSelf) submit_word.gameObject.SetActive(false);
		}
		if(!string.IsNullOrEmpty(cancel_title)) {
			cancel_word.text = cancel_title; show_button_cnt++;
			if( ! cancel_word.gameObject.activeSelf) cancel_word.gameObject.SetActive(true);
		} else {
			if(cancel_word.gameObject.activeSelf) cancel_word.gameObject.SetActive(false);
		}

		// With two buttons the factor is 1, so submit keeps its x and cancel mirrors it to -x.
		// With one button the factor is 0, so the visible button sits at x 0.
		var pos = submit_lpos;
		pos.x *= show_button_cnt-1;
		submit_word.transform.localPosition = pos;

		pos = submit_lpos;
		pos.x *= -(show_button_cnt-1);
		cancel_word.transform.localPosition = pos;
	}


	bool end_flag;
	public void EndAnim(){
		// Repeated calls return early, so the close fade and the Destroy happen only once.
		if(end_flag) return ;
		end_flag = true;
		StartCoroutine("end_anim");
	}
	IEnumerator end_anim() {

		MeshAlpha.FadeWithWord(this, 0, 0.3f);
		yield return new WaitForSeconds(0.3f);
		Destroy(gameObject);
	}



	
}
