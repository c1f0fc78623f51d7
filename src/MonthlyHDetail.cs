/*
 * Lists the monthly menu entries for a horizontal selector and handles their touches. A "go" entry
 * logs an analytics event, registers a shop callback and buys the monthly crystal product. A
 * "relive" entry logs an event and starts a purchase restore.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonthlyHDetail : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		HAutoMenu.margin = 0.1f;
		ResourceStrings strings = StepDirector.LoadResourceStrings("monthly");
		
		List<ResourceHash> hashes = new List<ResourceHash>();
		foreach(ResourceHash hash in strings) {
			// Entries whose run is restore or relive are dropped, so only the others reach the
			// menu.
			switch(hash["run"]) {
				case "restore":
				case "relive":
					break;
				default:
					hashes.Add(hash);
					break;
			}
		}
		return hashes;
	}
	
	public override void OnTouch(HMenu menu) {
		if(ended) return;
		
		Debug.Log(menu.hash.idx);
		Debug.Log(menu.hash["run"]);
		
		if(menu.hash["run"] == "go") {
			GoogleAnalytics.GAEvent evt = new GoogleAnalytics.GAEvent();
			evt.category = "monthly";
			evt.action = "go";
			evt.label = menu.hash["run"];
			GoogleAnalytics.Instance.Add(evt);
			
			// When PurchaseDirector calls it, this callback sends an economy log with the current
			// crystal, coin and friend totals, goes back a step and shows a confirmation dialog.
			PurchaseDirector.Instance.shop_callback = ()=>{
				List<GLog.Values> logs = new List<GLog.Values>();
				GLog.Values vals = GLog.Values.Hash(
					"monthly_crystal",1,
					"crystal",Data.crystal_num,
					"coin",Data.coin_num,
					"friend",Data.friend_point,
					"reason","shop");
				logs.Add(GLog.Values.Hash("type","economy","vals",vals,"time",GLog.Values.utc));
				
				GLog.Values log = new GLog.Values();
				log.path = "log.xml";
				log.Add("logs",logs);
				log.Send();
				
				StepDirector.Instance.GoBack();
				
				Dialog dialog = StepDirector.Instance.AddDialog();
				dialog.text = UIString.Get("monthly-crystal");
				dialog.OnSubmit(UIString.Get("confirm"),()=>{
					return true;
				});
			};
			
			string product_id = "crystal_m1";
			PurchaseDirector.Instance.Buy(product_id);
		}
		
		if(menu.hash["run"] == "relive") {
			GoogleAnalytics.GAEvent evt = new GoogleAnalytics.GAEvent();
			evt.category = "monthly";
			evt.action = "go";
			evt.label = menu.hash["run"];
			GoogleAnalytics.Instance.Add(evt);
			
			PurchaseDirector.Instance.Restore();
		}
	}
}
