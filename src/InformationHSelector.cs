/*
 * Rows come from the server information strings, one note per row. An empty list shows a dialog
 * whose button goes back. CheckNewInfo always saves the hash of the first string and compares it
 * with the stored one. It returns true only when that hash changed, and false when no hash was
 * stored yet.
 */
using UnityEngine;
using System.Collections.Generic;

public class InformationHSelector : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		HAutoMenu.margin = 0.01f;
		
		List<string> informations = ServerData.GetInformations();
		
		if(informations.Count == 0) {
			Dialog dlg = StepDirector.Instance.AddDialog();
			dlg.text = UIString.Get("non-information");
			dlg.OnSubmit(
				UIString.Get("back"),
				delegate() {
					StepDirector.Instance.GoBack();
					return true;
				}
			);
		}
		
		var arr = new List<ResourceHash>();
		
		foreach(string si in informations) {
			ResourceHash rh = new ResourceHash();
			rh["note"] = si;
			arr.Add(rh);
		}
		
		return arr;
	}
	
	
	
	public static bool CheckNewInfo() {
		List<string> informations = ServerData.GetInformations();
		
		if(0 < informations.Count) {
			string last_hash = UIString.LoadHash("last", "infomation");
			string new_hash = UIString.MakeHash(informations[0]);
			UIString.SaveHash("last", new_hash, "infomation");
			if(last_hash == null) {
				return false;
			}
			else {
				if(new_hash != last_hash) {
					return true;
				}
			}
		}
		return false;
	}
}
