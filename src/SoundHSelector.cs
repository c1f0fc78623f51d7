/*
 * Sound on/off menu whose touch sets StepDirector.soundVolume to 1 for the title "ON" or "オン" and
 * to 0 for any other title. It then resets the footer's back word, goes back a step and logs a
 * "sound/select" event. Touches after ending are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundHSelector : HSelector
{
    /* MENU */
    protected override List<ResourceHash> GetResourceHashes(){
        return base.GetResourceHashes();
    }
    
    public override void OnTouch(HMenu menu){
        if(this.ended) return;

        Debug.Log(menu.hash.idx);
        Debug.Log(menu.hash["title"]);

        int vol;
        if(menu.hash["title"] == "ON" || menu.hash["title"] == "オン"){
            vol = 1;
        }else{
            vol = 0;
        }
        StepDirector.soundVolume = vol;

        Footer.Instance.ResetBackWord();
        StepDirector.Instance.GoBack();

        GoogleAnalytics.GAEvent gae = new GoogleAnalytics.GAEvent();
        gae.category = "sound";
        gae.action = "select";
        gae.label = menu.hash["title"];
        
        GoogleAnalytics.Instance.Add(gae);
    }
}
