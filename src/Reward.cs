/*
 * Turns offerwall reward points reported by the server into crystals for the player. One Reward
 * component loads the saved point ledger and the per-site conversion table in Awake. Opening an
 * offerwall, or resuming after one was opened, starts the check_reward coroutine. That coroutine
 * fetches points from the server, converts whole crystals with RewardPoints.Dequeue, grants them,
 * shows a dialog and repeats after 15 seconds. RewardPoints keeps a log of received awards, used
 * to reject repeats, plus a running point balance per site, and both are saved together under
 * "reward".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

public class Reward : MonoBehaviour {

    #region AppDRVR

    const string IOS_APPC_MEDIA_KEY = "YOUR_APPC_MEDIA_KEY";

    const int APPD_SITE_ID = 0;
    const string APPD_SITE_KEY = "YOUR_APPD_SITE_KEY";
    const int APPD_RWD_MEDIA_ID = 0;

    #endregion
    #region Tapjoy

    const string TAPJOY_APP_ID = "YOUR_TAPJOY_APP_ID";
    const string TAPJOY_SECRET_KEY = "YOUR_TAPJOY_SECRET_KEY";

    #endregion
    #region Reward

    private static Reward me = null;
    public static Reward Instance
    {
        get
        {
            // Created on first use on a new GameObject; Awake then registers the instance.
            if (!me) me = new GameObject("Reward").AddComponent<Reward>();
            return me;
        }
    }

    RewardPoints reward_points = null;
    /// <summary>
    /// A site mapped to true here is hidden by CanVisibleRwd whatever the table says.
    /// </summary>
    Dictionary<string,bool> preliminarys = new Dictionary<string,bool>();
    private ResourceStrings rewards_resource_datas = null;
    bool checking_reward = false;

    
    [Serializable]
    class RewardPoints{
        
        public static RewardPoints Create(){
            object output = SavePath.DeSerialize("reward");
            if (output != null){
                return (RewardPoints)output;
            }
            return new RewardPoints();
        }

        public void Save(){
            SavePath.Serialize("reward",this);
        }

        /// <summary>
        /// Per-site balance with one entry per site, reusing RewardPoint with code left at 0. Every
        /// method that reads it creates it lazily.
        /// </summary>
        List<RewardPoint> taked_points = null;

        public void Add(string site , int code , int point){

            // A repeat of a site and nonzero code already in the log is ignored, so the same award
            // fetched twice counts once. Code 0 is added every time.
            if (0 <= this.IndexOf(site , code)){
                if (code != 0){
                    /* normal reward.*/
                    return ;
                }
            }

	        // The log only serves duplicate detection; the spendable balance is kept separately in
	        // taked_points.
	        logs.Add(new RewardPoint(site,code,point));
            AddTakedPoint(site,point);
        }

        

        public int IndexOf(string site,int code){
            for (int i=0;i<logs.Count;i++)
            {
                if (logs[i].code == code && logs[i].site == site){
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Drops log entries older than seven days; after that, Add accepts the same site and code
        /// again.
        /// </summary>
        public void GC()
        {
            List<int> remove_indexs = new List<int>();
            DateTime now_utc = DateTime.UtcNow;
            for (int i = 0; i < logs.Count; i++)
            {
                TimeSpan span = new TimeSpan(now_utc.Ticks - logs[i].utc.Ticks);
                if (span.Ticks > new TimeSpan(7,0,0,0).Ticks){
                    remove_indexs.Add(i);
                }
            }

            // Removing from the highest index down keeps the lower indexes valid while entries are
            // removed.
            remove_indexs.Sort();
            for (int i = remove_indexs.Count -1 ; 0 <= i ; i--){
                logs.RemoveAt(remove_indexs[i]);
            }
        }

        /// <summary>
        /// Converts the balance of the first site that has enough points for at least one crystal
        /// and returns that count, so callers loop until it returns 0. For example, 250 points at a
        /// point2crystal ratio of 100 give 2 crystals and leave 50. Sites with no ratio in the
        /// table keep their points. GC runs only on the call that finds nothing to convert.
        /// </summary>
        public int Dequeue(){

            List<string> sites = GetSites();
            foreach(string site in sites){
                int ratio = Reward.Instance.GetRewardPointForCrystal(site);
                if (ratio == 0){
                    continue; // not cal rate.
                }

                int take_point = GetTakedPoint(site);
                int crystal = take_point / ratio;
                if (crystal == 0){
                    continue; // cant get reward.
                }

                int subtotal_point = crystal * ratio;
                AddTakedPoint(site,(-subtotal_point));

                return crystal;
            }
            GC();
            return 0;
        }

        public int GetTakedPoint(string site){
            if (taked_points== null){
                taked_points = new List<RewardPoint>();
            }
            
            for (int i = 0; i < taked_points.Count; i++)
            {
                if (taked_points[i].site == site){
                    return taked_points[i].point;
                }
            }
            return 0;
        }

        private int AddTakedPoint(string site,int add_point){

            if (taked_points== null){
                taked_points = new List<RewardPoint>();
            }

            for (int i = 0; i < taked_points.Count; i++)
            {
                if (taked_points[i].site == site){
                    taked_points[i].point += add_point;
                    return taked_points[i].point;
                }
            }

            RewardPoint site_point = new RewardPoint(site,add_point);
            taked_points.Add(site_point);
            return site_point.point;
        }

        private List<string> GetSites(){
            if (taked_points== null){
                taked_points = new List<RewardPoint>();
            }
            List<string> sites = new List<string>();
            for (int i = 0; i < taked_points.Count; i++)
            {
                sites.Add(taked_points[i].site);
            }
            return sites;
        }

        [Serializable]
        public class RewardPoint{
            public string site = null;
            public int code = 0;
            public int point = 0;
            public System.DateTime utc = System.DateTime.UtcNow;
            public RewardPoint(string site , int code , int point){
                this.site = site;
                this.code = code;
                this.point = point;
            }

            public RewardPoint(string site , int point){
                this.site = site;
                this.point = point;
            }
        }
        

        private List<RewardPoint> logs = new List<RewardPoint>();
    }

    void Awake(){
        // If another instance was registered, its component is destroyed and this one takes over
        // as the shared instance.
        if (me != this)
        {
            if (me)
            {
                Destroy(me);
            }
            me = this;
        }

        reward_points = RewardPoints.Create();
        string fragment = null;
        // rewards.txt is read from the term files that ServerData has saved. Without it every site
        // has ratio 0, so nothing is shown or converted.
        object output = ServerData.TermFile(new Uri("serverdata:rewards.txt") , ref fragment);
        if (output != null){
            rewards_resource_datas = ResourceStrings.Parse((string)output);
        }

        // The tracker is skipped in the editor, and it is given the user id only when one is set.
        if (!Application.isEditor){
            if (string.IsNullOrEmpty(Data.uid)){
                AppDriver.Android.AppDTracker.requestAppDriver(APPD_SITE_ID,APPD_SITE_KEY,AppDriver.Android.AppDTracker.SETTING_MODE);
            }
            else{
                AppDriver.Android.AppDTracker.requestAppDriver(APPD_SITE_ID,APPD_SITE_KEY,AppDriver.Android.AppDTracker.SETTING_MODE,Data.uid);
            }
        }
    }

    /// <summary>
    /// Returns the points per crystal from the first table row whose site matches, or 0 when the
    /// table or the row is missing.
    /// </summary>
    public int GetRewardPointForCrystal(string site){
        if (rewards_resource_datas!=null){
            foreach(ResourceHash line in rewards_resource_datas){
                if (line["site"] == site){
                    return line.Int("point2crystal");
                }
            }
        }
        return 0;
    }

    public bool CanVisibleRwd(string site){
        string key = "visible_android";

		bool flag = false;
		if (preliminarys.TryGetValue(site,out flag)){
			if (flag){
				return false;
			}
		}
        
        if (rewards_resource_datas!=null){
            foreach(ResourceHash line in rewards_resource_datas){
                if (line["site"] == site){
                    // A site is visible only when visible_android is 1 and it has a nonzero
                    // conversion ratio.
                    return line.Int(key) == 1 && 0 != line.Int("point2crystal");
                }
            }
        }

        return false;
    }

    public void CheckReward(){
        checking_reward = true;
        // Stopping by name first keeps a single check_reward loop running, restarted with try_cnt
        // back at 0.
        StopCoroutine("check_reward");
        StartCoroutine("check_reward");
    }
    
    #region AppC

    string appc_service_id = null;

    public void OpenAppcReward(string service_id){
        // checking_reward is set only for service ids that map to a nonzero amount, so only those
        // start a check on resume.
        int amount = PurchaseDirector.id2amount(service_id);
        if (amount != 0){
            checking_reward = true;
        }
    }
    
    public void CheckAppcReward(string service_id){
        appc_service_id = service_id;
        CheckReward();
    }

    IEnumerator check_appc_service(string service_id){
        yield break;
    }
    #endregion

    #region Tapjoy

    bool checking_tapjoy = false;

    public void OpenAppDRwd(){
        if (Application.isEditor){
            return ;
        }
        // Without a user id the offerwall is not opened and checking_reward stays unchanged.
        if (string.IsNullOrEmpty(Data.uid)){
            return;
        }

        System.Collections.Hashtable hash = new System.Collections.Hashtable();
        hash.Add(AppDriver.Android.AppDTracker.MEDIA_ID , APPD_RWD_MEDIA_ID);
        hash.Add(AppDriver.Android.AppDTracker.IDENTIFIER , Data.uid);
        AppDriver.Android.AppDTracker.openOfferwall(hash);
        checking_reward = true;
    }
    #endregion

    public void OnApplicationPause(bool pause){

        // In this file checking_reward is only ever set to true. Once an offerwall has been
        // opened, every later resume restarts the check.
        if (!pause && checking_reward){
            CheckReward();
        }
    }

    IEnumerator check_reward()
    {
        int try_cnt = 0;
        for(;;)
        {

            if (!string.IsNullOrEmpty(appc_service_id)){
                StopCoroutine("check_appc_service");
                yield return StartCoroutine("check_appc_service",appc_service_id);
            }

            // The server is queried only on the first three passes (try_cnt 0 to 2); later passes
            // only convert the saved balance.
            if (try_cnt <= 2){
                GLog.Values values = new GLog.Values();
                values.path = "advertisementpoint.xml";
                Dictionary<int,int> points = new Dictionary<int, int>();
            
                bool get_reward = false;
                // The callback can run later, so the loop below waits for it. get_reward is set
                // even when doc is null, so a failed request does not stall the loop.
                values.Send(
                    (XmlDocument doc)=>{
                        if (doc != null){
                            foreach(XmlElement element in doc.GetElementsByTagName("point")){
                                int point = 0;
                                int current_code = 0;
                                // Entries whose point or code attribute does not parse as an
                                // integer are skipped.
                                if (
                                    int.TryParse(element.GetAttribute("point") , out point) &&
                                    int.TryParse(element.GetAttribute("code") , out current_code))
                                    {
                                        reward_points.Add(element.GetAttribute("site") , current_code , point);
                                }
                            }
                            // The ledger is saved after every parsed response, before any
                            // conversion happens.
                            reward_points.Save();
                        }
                        
                        get_reward = true;
                        return ;
                    }
                );
            
                while (!get_reward){
                    yield return 0;
                }
            }

            bool finish_alert = false;
            int add_crystal = 0;
            // Each Dequeue call converts one site, so this loop runs until no site has enough
            // points left.
            for (int crystal = reward_points.Dequeue(); crystal != 0; crystal = reward_points.Dequeue()){
                Messages.Message.CalcPresent("reward", 0, crystal, 0, 0);
                add_crystal += crystal;
            }
            // Balances are saved only when crystals were granted, and the dialog must be confirmed
            // before the loop goes on.
            if (add_crystal != 0){
                reward_points.Save();
                Dialog dialog = StepDirector.Instance.AddDialog();
                dialog.text = string.Format(UIString.Get("add-crystal"), add_crystal);
                dialog.OnSubmit(UIString.Get("confirm"), delegate() {
                    finish_alert = true;
                    return true;
                });
            }
            else{
                finish_alert = true;
            }
            
            while(!finish_alert)
            {
                yield return 0;
            }

            
            // After each pass the loop waits 15 seconds and runs again for as long as the
            // component lives.
            yield return new WaitForSeconds(15);

            try_cnt ++;
        }
    }
    #endregion
}
