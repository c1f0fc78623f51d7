/*
 * Lists ResultList entries in order. Each row carries its list index, the spread title and the
 * local time formatted as yyyy/MM/dd HH:mm. Building the list clears the chosen result, category
 * and event type, and an empty list shows a dialog whose button goes back. Touching a row stores
 * that result and opens the history spread step.
 */
using UnityEngine;
using System.Collections.Generic;

public class HistoryHSelector : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		StepDirector.Instance.result_spread = null;
		StepDirector.Instance.event_type = 0;
		StepDirector.Instance.category = null;
		StepDirector.Instance.subcategory = null;
		
		ResultList rl = ResultList.Instance;

		if(rl.Count  == 0) {
			Dialog dlg = StepDirector.Instance.AddDialog();
			dlg.text = UIString.Get("non-history");
			dlg.OnSubmit(
				UIString.Get("back"),
				delegate() {
					StepDirector.Instance.GoBack();
					return true;
				}
			);
		}

		int idx = 0;
		var arr = new List<ResourceHash>();
		foreach(ResultSpread spr in rl) {
			ResourceHash rh = new ResourceHash();
			// The index is stored as text so OnTouch can read it back with Int and index
			// ResultList.
			rh["idx"] = "" + idx;
			rh["title"] = spr.spread_data.title;
			rh["note"] = spr.localDatetime.ToString("yyyy/MM/dd HH:mm");
			arr.Add(rh);
			++idx;
		}
		
		return arr;
	}
	
	public override void OnTouch(HMenu menu) {
		if(ended) { return; }
	
		int idx = menu.hash.Int("idx");
		
		ResultList rl = ResultList.Instance;
		
		var spr = rl[idx];
		StepDirector.Instance.result_spread = spr;
		StepDirector.Instance.step = StepDirector.Step.OpenHistorySpread;
	}
}
