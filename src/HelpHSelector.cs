/*
 * HelpHSelector lists every entry of the "helps" table. On touch it opens the Help step and stores
 * the entry's idx in the static selected_idx. HelpHDetail then shows only the entry with that idx,
 * using a row margin of 0.1.
 */
using UnityEngine;
using System.Collections.Generic;

public class HelpHDetail : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		HAutoMenu.margin = 0.1f;
	
		ResourceStrings rs = StepDirector.LoadResourceStrings("helps");

		var arr = new List<ResourceHash>();
		
		foreach(ResourceHash rh in rs) {
			if(rh.idx == selected_idx) {
				arr.Add(rh);
				break;
			}
		}
		
		return arr;
	}
	
	public static int selected_idx = 0;
}

public class HelpHSelector : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		ResourceStrings rs = StepDirector.LoadResourceStrings("helps");
		
		return rs;
	}
	
	public override void OnTouch(HMenu menu) {
		if(ended) { return; }
		
		StepDirector.Instance.step = StepDirector.Step.Help;
		HelpHDetail.selected_idx = menu.hash.idx;
	}
}
