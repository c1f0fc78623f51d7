/*
 * One row per language table, titled with its name and carrying its languages list; the current
 * language gets a label note. A touch sets the language to the first entry of that list and does
 * nothing if the list is empty. It then resets the footer back word, goes back and logs an
 * analytics event with that language.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguageHSelector : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		var arr = new List<ResourceHash>();
		
		foreach(ResourceHash lang_menu in ResourceStrings.language_resourcestrings) {
			ResourceHash rh = new ResourceHash();
			
			rh["title"] = lang_menu["name"];
			rh["languages"] = lang_menu["languages"];
			
			if(lang_menu["id"] == ResourceStrings.language_id) {
				rh["note"] = UIString.Get("selected-language");		// 選択中の場合はラベルをつける
			}
			
			arr.Add(rh);
		}
		
		return arr;
	}
	
	public override void OnTouch(HMenu menu) {
		if(ended) { return; }
		
		string[] lns = menu.hash.Array("languages");
		if(0 < lns.Length) {
			ResourceStrings.language = lns[0];
		}
		else {
			return;
		}
		
		Footer.Instance.ResetBackWord();

		StepDirector.Instance.GoBack();
		
		GoogleAnalytics.GAEvent ev = new GoogleAnalytics.GAEvent();
		ev.category = "language";
		ev.action = "select";
		ev.label = lns[0];
		GoogleAnalytics.Instance.Add(ev);
	}
}
