/*
 * Menu with Edit and Replay buttons that pass this menu to a CalendarHistoryHSelector. Under any
 * other selector type the casts throw InvalidCastException. Once HAutoMenu has finished sizing,
 * init_size2 places the buttons just below the text and makes the collider 0.1 taller.
 */
using UnityEngine;
using System.Collections;

public class HResultMenu : HAutoMenu {

	public override void Make () {
		base.Make();

		StartCoroutine("init_size2");

		transform.FindChild("Buttons/Edit").GetComponent<Word>().text = UIString.Get("edit");
		transform.FindChild("Buttons/Replay").GetComponent<Word>().text = UIString.Get("replay");
		var edit_touch = TouchSide.Attach(transform.FindChild("Buttons/Edit"));
		var replay_touch = TouchSide.Attach(transform.FindChild("Buttons/Replay"));
		edit_touch.OnTouch((TouchSide.Event evt)=>{
			Debug.Log("Edit");
			((CalendarHistoryHSelector)selector).OnTouchEdit(this);
			return true;
		});
		replay_touch.OnTouch((TouchSide.Event evt)=>{
			Debug.Log("Replay");
			((CalendarHistoryHSelector)selector).OnTouchReplay(this);
			return true;
		});
	}

	IEnumerator init_size2() {
		// Waits for the base init_size coroutine to set _maked, so that col_size already fits the
		// text.
		while(!_maked) {
			yield return 0;
		}

		var col_size = ((BoxCollider)transform.collider).size;
		var tbuttons = transform.FindChild("Buttons");
		var lpos = tbuttons.localPosition;
		// Example: a collider height of 0.6 puts the buttons at y -0.55, and the collider then
		// grows to 0.7.
		lpos.y = - (col_size.y - 0.05f);
		tbuttons.localPosition = lpos;
		col_size += Vector3.up * 0.1f;
		((BoxCollider)transform.collider).size = col_size;

	}


	
}
