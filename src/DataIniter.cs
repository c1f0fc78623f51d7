/*
 * Runs data setup once on wake, keeps a static handle to itself, and hides or shows the ad banner
 * as the app pauses and resumes.
 */
using UnityEngine;
using System;

public class DataIniter : MonoBehaviour {
    public static DataIniter Instance
    {
        get { return me; }
    }
    private static DataIniter me = null;
    DateTime pause_utc;

    void Awake()
    {
        me = this;
		Data.Init();
        // Turns the behaviour off after setup, so Unity skips its per-frame updates; the handle in
        // me stays set.
        enabled = false;
    }

	public void OnApplicationPause(bool pause) {
		if(pause) {
            pause_utc = System.DateTime.UtcNow;
			AdMobManager.instance.hide();	
		} else {
            ShowAd();
			if(Application.loadedLevelName!="stage") {
				TimeSpan datespan = new TimeSpan(4,0,0);
				TimeSpan diff = DateTime.UtcNow - pause_utc;
				if(datespan<diff) {
				}
			}
		}
	}

    public void ShowAd()
    {
        Debug.Log("ShowAd:" + PurchaseDirector.Instance.monthly + "\t" + PurchaseDirector.Instance.is_monthly);
        // The banner shows only while PurchaseDirector.Instance.is_monthly is false.
        if (!PurchaseDirector.Instance.is_monthly)
        {
            AdMobManager.instance.show();
        }
        else
        {
            AdMobManager.instance.hide();
        }
    }
}
