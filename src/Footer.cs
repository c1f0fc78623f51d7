/*
 * Drives the footer's Next and Back words. SetNext enables Next by supplying a handler, and a null
 * handler disables it; back_enabled does the same for Back. Each fades its word in or out only
 * when its state changes. Back touches and the Escape key both go through GoBack, which does
 * nothing while Back is disabled. GoBack prefers hook_back_touch and otherwise falls back to
 * StepDirector.
 */
using UnityEngine;


public class Footer : MonoBehaviour {

	private static Footer me = null;
	public static Footer Instance { get { return me; }}
	void Awake() {me = this;}


	Word next_word, back_word;
	private TouchSide.EventFunc next_touch;
	public TouchSide.EventFunc hook_back_touch; //for app
	private bool _back_enabled = false;
	public bool back_enabled {
		set {
			bool old_value = _back_enabled;
			_back_enabled = value;
			if(old_value != _back_enabled) {
				back_word.FadeStop();
				if(_back_enabled) {
					back_word.Fade(1, 0.5f);
				} else {
					back_word.Fade(0, 0.5f);
				}
			}
		}
		get { return _back_enabled; }
	}


	void Start() {
		next_word = transform.FindChild("NextButton").GetComponent<Word>();
		next_word.text = UIString.Get("next");

		back_word = transform.FindChild("BackButton").GetComponent<Word>();
		back_word.text = UIString.Get("back");

		next_word.opacity = 0.0f;
		back_word.opacity = 0.0f;
		TouchSide.Attach(next_word).OnTouch((TouchSide.Event evt)=>{
			if(next_enabled) return next_touch(evt);
			return false;
		});
		TouchSide.Attach(back_word).OnTouch((TouchSide.Event evt) =>{
			return GoBack(evt);
		});

		foreach(var ts in GetComponentsInChildren<TouchSide>() ) {
			ts.sortingOrder += 20;
		}
	}

	public void ResetBackWord() {
		back_word.text = UIString.Get("back");
	}

	bool GoBack(TouchSide.Event evt) {
		if(back_enabled) {
			if(hook_back_touch != null) {
				return hook_back_touch(evt);
			} else {
				StepDirector.Instance.GoBack();
				return true;
			}
		}
		return false;
	}

	public void SetNext(string next_title, TouchSide.EventFunc on_touch) {
		// Whether Next is enabled is derived from next_touch, so the state is compared before and
		// after. Changing only the title never starts a fade.
		var old_value = next_enabled;
		next_touch = on_touch;
		next_word.text = next_title;
		if(old_value != next_enabled) {
			next_word.FadeStop();
			if(next_enabled) {
				next_word.Fade(1, 0.5f);
			} else {
				next_word.Fade(0, 0.5f);
			}
		}
	}


	bool next_enabled { get { return next_touch != null; } } 


	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// Escape passes a null event, so any hook_back_touch must cope with a null evt.
			GoBack(null);
		}
	}

	
}
