/*
 * Sizes a menu's BoxCollider to fit its title and note words. After base Make fills the texts,
 * init_size stacks the note below the title and records the highest and lowest word bounds in this
 * menu's local space. It then waits until each word with text has reported a mesh rebuild. Finally
 * it sets the collider's height and centre and turns maked true, which HResultMenu polls before
 * laying out its buttons.
 */
using UnityEngine;
using System.Collections;

public class HAutoMenu : HMenu {

	public static float margin = 0.1f;

	protected bool _maked;
	public override bool maked { get { return _maked; }}

	public override void Make () {
		var col_size = ((BoxCollider)collider).size;

		base.Make();

		StartCoroutine("init_size");	
	}

	IEnumerator init_size() {
		Vector3 max_lpos = Vector3.zero;
		Vector3 min_lpos = Vector3.zero;
		int change_cnt = 0;
		Word.MeshChangeFunc mesh_func = null;
		// Bounds are compared against values that start at zero, so the collider always spans from
		// local y 0 down to the lowest word edge.
		mesh_func = (Word word, Word.RedrawFlag redraw) => {
			var r = word.renderer;
			var pos = transform.InverseTransformPoint(r.bounds.max);
			if(max_lpos.y < pos.y) max_lpos = pos;
			pos = transform.InverseTransformPoint(r.bounds.min);
			if(pos.y < min_lpos.y) min_lpos = pos;
			// A direct call (flag None) only measures; a rebuild also unsubscribes and counts.
			if(redraw == Word.RedrawFlag.None) return;
			word.meshChange -= mesh_func;
			change_cnt++;
		};

		int need_change_cnt = 0;
		if(title_word) {
			title_word.meshChange += mesh_func;
			//set position
			var npos = title_word.transform.localPosition;
			npos.y = - margin;
			title_word.transform.localPosition = npos;

			if(!string.IsNullOrEmpty(title_word.text)) 
				need_change_cnt++;

			if(note_word) {
				//set position
				npos = note_word.transform.localPosition;
				// The note goes below the title's rendered height plus two margins; e.g. a title
				// height of 0.2 with margin 0.1 puts the note at y -0.4.
				npos.y = - title_word.renderer.bounds.size.y - margin*2;
				note_word.transform.localPosition = npos;
			}
			// Calling it directly measures the current bounds; the subscription stays for the rebuild.
			mesh_func(title_word, Word.RedrawFlag.None);
		}

		if(note_word) {
			note_word.meshChange += mesh_func;
			if(!string.IsNullOrEmpty(note_word.text)) 
				need_change_cnt++;

			// When the title is empty, the note moves up into the title's slot at -margin.
			if(title_word && string.IsNullOrEmpty(title_word.text)) {
				//set position
				var npos = note_word.transform.localPosition;
				npos.y = - margin;
				note_word.transform.localPosition = npos;
			}

			mesh_func(note_word, Word.RedrawFlag.None);
		}

		// Yields one frame at a time. Only words with non-empty text count toward need_change_cnt.
		while(change_cnt < need_change_cnt) { yield return 0; }

		// init_height
		float col_height = margin + (max_lpos.y - min_lpos.y);
		var col_size = ((BoxCollider)collider).size;
		col_size.y = col_height;
		((BoxCollider)collider).size = col_size;
		//init center
		var col_center = ((BoxCollider)collider).center;
		col_center.y = -col_height/2;
		((BoxCollider)collider).center = col_center;

		// this menu completed.
		_maked = true;

	}

}
