/*
 * Drives the app's screen flow as a single state machine. Assigning the step property ends the
 * current selector's animation, records the step in a back-history list and runs GoStep. GoStep
 * instantiates the prefab for that screen under the main camera, sets the footer back button and
 * header orbs, logs an analytics screen name and refreshes the header title. Screens advance by
 * assigning step or step+1 and return with GoBack, which pops the history. Dialogs are queued by
 * AddDialog and shown one at a time from LateUpdate, and the instance is reached through the
 * static Instance set in Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class StepDirector : MonoBehaviour {
	/// <summary>
	/// Screen states in flow order. Callers advance with step+1, so the relative order of values
	/// such as CardSelect, ShuffleFinger, ShuffleCut, OpenSpread, OpenHistorySpread and OpenCard is
	/// part of the flow, and inserting a value between them changes where step+1 leads.
	/// </summary>
	public enum Step {
		None = -1,
		Loading = 0,			//データロード中
		Title,					//トップ
		FirstSelect,			//６メニュー
		StoreSelect,			//  -クレジットを補充する
		Monthly,				//  -月額詳細
		Calendar,				//  -1週間の運勢
		CalendarHistorySelect,	//  -カレンダー結果履歴
		HistorySelect,			//  -結果履歴
		EtcSelect,				//  -その他メニュー(極)なし
		LanguageSelect,			//  -  -言語選択
		SoundSelect,			//  -  -サウンドON・OFF
		HelpSelect,				//  -  -ヘルプ
		Help,					//  -  -  ヘルプ詳細
		Information,			//  -  -インフォメーション
		Agreement,				//  -  -利用規約詳細
		ReturnTitle,			//　戻る・・・タイトルへ
		CategorySelect,			//　カテゴリー選択
		SpreadSelect,			//　スプレッド選択
		CardSelect,				//　カード種別選択
		ShuffleFinger,			//　フィンガーシャッフル
		ShuffleCut,				//　カットシャッフル
		OpenSpread,				//　スプレッドオープン
		OpenHistorySpread,		//　履歴オープン
		OpenCard,				//　カードオープン
		MessageInput,			//　メッセージ入力
		End,					//　結果表示終了
	}
	/// <summary>
	/// Scale applied to the stored volume before it reaches the background AudioSource, e.g. a
	/// saved volume of 1.0 plays at 0.4 and 0.5 plays at 0.2.
	/// </summary>
	private const float VOLUME_BIAS = 0.4f;

	public Transform vtitle;
	public Transform vhselector;
	public Transform vfirstmenuobjs;
	public Transform vsecondselector;
	public Transform vsecondmenuobjs;
	public Transform vspreadselector;
	public Transform vcardselector;
	public Transform vshufflefinger;
	public Transform vshufflecut;
	public Transform vopenspread;
	public Transform vopencard;
	public Transform vdialog;
	public Transform vcalendarselector;
	public Transform vcard;
	public Transform vcreatemessage;

	public int first_type;
	public int event_type;
	public Category category;
	public SubCategory subcategory;
	[NonSerialized]
	public SpreadData spread_data;
	public int miner_type;
    public CardState.Kind kind = CardState.Kind.Marseille;	//カードの種類

	public List<Card> cards;

	public int calendar_year;
	public int calendar_month;
	public int calendar_day;
	public float calendar_scroll_y;

	[NonSerialized]
	public ResultSpread result_spread;
	[NonSerialized]
	public ResultSpreadP result_spreadp;

	/// <summary>
	/// Singleton reference set in Awake and returned by Instance; a later StepDirector's Awake
	/// replaces it.
	/// </summary>
	static StepDirector me = null;
	
	Step _step = Step.None;			//現在のステップ
	
	/// <summary>
	/// Back history of visited steps, oldest first; AddStep keeps each step at most once and Back
	/// pops from the end.
	/// </summary>
	List<Step> steps = new List<Step>();
	/// <summary>
	/// Dialogs created by AddDialog that are still inactive and waiting for LateUpdate to show
	/// them.
	/// </summary>
	List<Dialog> dialogs = new List<Dialog>();
	
	/// <summary>
	/// True once a Category has been assigned; a null category means none is chosen yet.
	/// </summary>
	public bool category_selected { get { return this.category != null; }}
	
	/// <summary>
	/// Background music source created on the Title step. It is static so the soundVolume setter
	/// can adjust it without an instance, and it is null until Title has run.
	/// </summary>
	static AudioSource bg_source = null;
	/// <summary>
	/// Volume persisted in PlayerPrefs, 1.0 when never saved; setting it saves the value and
	/// immediately rescales the playing background music.
	/// </summary>
	public static float soundVolume {
		get {
			return PlayerPrefs.GetFloat("sound_volume", 1.0f);
		}
		set {
			PlayerPrefs.SetFloat("sound_volume", value);
			if(bg_source) {
				bg_source.volume = value * VOLUME_BIAS;
			}
		}
	}

	/// <summary>
	/// Assigning a different step runs the whole transition; assigning the current value does
	/// nothing, so the same screen is not rebuilt by reassigning it.
	/// </summary>
	public Step step {
		get { return this._step; }
		set{
			Step last_step = _step;
			this._step = value;
			
			if(last_step != this._step) {
				// The outgoing screen's selector gets EndAnim before the new screen is built;
				// last_selector still points at it here because GoStep replaces it only
				// afterwards.
				if(last_selector) { last_selector.EndAnim(); }
				// Reaching the top menu wipes the back history first, so FirstSelect becomes the
				// only entry and back from it has nowhere to go.
				if(this._step == Step.FirstSelect) {
					this.ClearBacks();
				}
				// History is updated before GoStep because the OpenHistorySpread branch removes
				// the last entry, expecting it to be the step just added.
				this.AddStep(this._step);
				this.GoStep();
			}
		}
	}
	
	public static StepDirector Instance {
		get { return me; }
	}

	/// <summary>
	/// Registers the singleton and enters Loading, whose GoStep branch builds nothing and only
	/// refreshes the header.
	/// </summary>
	void Awake() {
		me = this;
		step = Step.Loading;
	}
	
	Selector _last_selector;
	/// <summary>
	/// Current screen's selector; every assignment also clears the header's wait_title flag.
	/// </summary>
	Selector last_selector {
		get { return this._last_selector; }
		set {
			this._last_selector = value;
			Header.Instance.wait_title = false;
		}
	}
	
	/// <summary>
	/// Builds the screen for the current step. Most branches instantiate a prefab, parent it to the
	/// main camera, zero its rotation and unit-scale it, then keep its Selector in last_selector.
	/// Shared menus instead come from CreateHSelecter, with their HSelector swapped for a
	/// specialised one. Each branch sets the footer back button and logs an analytics title, and
	/// the header text is refreshed after the switch.
	/// </summary>
	void GoStep() {
		switch(step) {
		case Step.Loading:
			break;
		case Step.Title:
		{
			// The title prefab is not parented to the camera, so its local position is a world
			// position of (0, 5, -8).
			Transform trans = (Transform)Instantiate(vtitle);
			trans.localPosition = new Vector3(0, 5.0f, -8.0f);
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			
			// Starts background music and applies the saved volume scaled by VOLUME_BIAS.
			bg_source = Sounds.Play("Sounds/bg");
			bg_source.volume = soundVolume * VOLUME_BIAS;
			AddAnalytics("タイトル");
			break;
		}
		case Step.FirstSelect:
		{
			last_selector = CreateHSelecter();
			((HSelector)last_selector).level = "first";
			// Back is disabled because the history was just cleared and there is nothing behind
			// the top menu.
			Footer.Instance.back_enabled = false;
			Header.Instance.DrawOrbs(true);
			AddAnalytics("メニュー");
			break;
		}
		case Step.StoreSelect:
		{
			last_selector = CreateHSelecter();
			// Destroy on a component only takes effect after the current update loop, so
			// last_selector.gameObject is still reachable on the next line, where the replacement
			// StoreHSelector is added to the same instantiated object.
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<StoreHSelector>();
			Footer.Instance.back_enabled = true;
			AddAnalytics("ショップ");
			break;
		}
		case Step.Monthly:
		{
			last_selector = CreateHSelecter();
			// Same swap as the store screen: the generic HSelector is removed and MonthlyHDetail
			// takes its place on the same object, using the Detail menu name.
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<MonthlyHDetail>();
			((HSelector)last_selector).menu_name = "Detail";
			Footer.Instance.back_enabled = true;
			AddAnalytics("月額詳細");
			break;
		}
		case Step.Calendar:
		{
			Transform trans = (Transform)Instantiate(vcalendarselector);
			// Parenting happens before setting position, and position is a world coordinate, so
			// the object sits at world (0, 0, 1) while its rotation follows the camera through the
			// zeroed local angles.
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			Footer.Instance.back_enabled = true;
			last_selector = trans.GetComponent<CalendarSelector>();
			AddAnalytics("カレンダー");
			break;
		}
		case Step.CalendarHistorySelect:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<CalendarHistoryHSelector>();
			Footer.Instance.back_enabled = true;
			AddAnalytics("カレンダー結果履歴");
			break;
		}
		case Step.EtcSelect:
		{
			last_selector = CreateHSelecter();
			((HSelector)last_selector).level = "etc";
			Footer.Instance.back_enabled = true;
			AddAnalytics("その他メニュー");
			break;
		}
		case Step.LanguageSelect:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<LanguageHSelector>();
			Footer.Instance.back_enabled = true;
			AddAnalytics("言語選択");
			break;
		}
		case Step.SoundSelect:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<SoundHSelector>();
			((HSelector)last_selector).level = "sound";
			Footer.Instance.back_enabled = true;
			AddAnalytics("サウンドON・OFF");
			break;
		}
		case Step.HelpSelect:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<HelpHSelector>();
			((HSelector)last_selector).menu_name = "HelpMenu";
			Footer.Instance.back_enabled = true;
			AddAnalytics("ヘルプリスト");
			break;
		}
		case Step.Help:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<HelpHDetail>();
			((HSelector)last_selector).menu_name = "Detail";
			Footer.Instance.back_enabled = true;
			AddAnalytics("ヘルプ詳細");
			break;
		}
		case Step.Information:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<InformationHSelector>();
			((HSelector)last_selector).menu_name = "Detail";
			Footer.Instance.back_enabled = true;
			AddAnalytics("インフォメーション");
			break;
		}
		case Step.Agreement:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<AgreementHDetail>();
			((HSelector)last_selector).menu_name = "Detail";
			Footer.Instance.back_enabled = true;
			AddAnalytics("利用規約");
			break;
		}
		case Step.HistorySelect:
		{
			last_selector = CreateHSelecter();
			UnityEngine.Object.Destroy(last_selector);
			last_selector = last_selector.gameObject.AddComponent<HistoryHSelector>();
			Footer.Instance.back_enabled = true;
			AddAnalytics("結果履歴");
			break;
		}
		case Step.CategorySelect:
		{
			Transform trans = (Transform)Instantiate(vsecondselector);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			Footer.Instance.back_enabled = true;
			last_selector = trans.GetComponent<Selector>();
			AddAnalytics("カテゴリー選択");
			break;
		}
		case Step.SpreadSelect:
		{
			Transform trans = (Transform)Instantiate(vspreadselector);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			Footer.Instance.back_enabled = true;
			last_selector = trans.GetComponent<Selector>();
			Footer.Instance.back_enabled = true;
			AddAnalytics("スプレッド選択");
			break;
		}
		case Step.CardSelect:
		{
			Transform trans = (Transform)Instantiate(vcardselector);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			Footer.Instance.back_enabled = true;
			last_selector = trans.GetComponent<Selector>();
			
			AddAnalytics("カード種別選択");
			break;
		}
		case Step.ShuffleFinger:
		{
			// Back is disabled from the shuffle onward and the header orbs are hidden; ShuffleCut
			// keeps whatever footer state ShuffleFinger left.
			Footer.Instance.back_enabled = false;
			Transform trans = (Transform)Instantiate(vshufflefinger);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			last_selector = trans.GetComponent<Selector>();
			Header.Instance.DrawOrbs(false);
			AddAnalytics("フィンガーシャッフル");
			break;
		}
		case Step.ShuffleCut:
		{
			Transform trans = (Transform)Instantiate(vshufflecut);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			last_selector = trans.GetComponent<Selector>();
			Header.Instance.DrawOrbs(false);
			AddAnalytics("カットシャッフル");
			break;
		}
		case Step.OpenSpread:
		{
			Transform trans = (Transform)Instantiate(vopenspread);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			last_selector = trans.GetComponent<Selector>();
			
			Footer.Instance.back_enabled = false;
			AddAnalytics("オープン");
			Header.Instance.DrawOrbs(false);
			break;
		}
		case Step.OpenHistorySpread:
		{
			// Without a stored result there is nothing to replay, so the flow passes straight on
			// to OpenCard, and this pass-through step leaves the back history.
			if(result_spread == null) {
				this.steps.RemoveAt(this.steps.Count-1);
				// step+1 here is OpenCard, and this nested assignment runs OpenCard's full
				// transition before this call returns.
				step = step+1;
			} else {
				Transform trans = (Transform)Instantiate(vopenspread);
				trans.parent = Camera.main.transform;
				trans.position = Vector3.forward;
				trans.localEulerAngles = Vector3.zero;
				trans.localScale = Vector3.one;
				last_selector = trans.GetComponent<Selector>();
				
				Footer.Instance.back_enabled = false;
				// The vopenspread prefab carries an OpenSpread. Its vobj is moved to a new
				// OpenHistorySpread component and the OpenSpread is destroyed, so replaying
				// history reuses the same prefab.
				OpenSpread old_openspread = (OpenSpread)last_selector;
				OpenHistorySpread new_openspread = trans.gameObject.AddComponent<OpenHistorySpread>();
				last_selector = new_openspread;
				new_openspread.vobj = old_openspread.vobj;
				UnityEngine.Object.Destroy(old_openspread);
				AddAnalytics("履歴オープン");
				Header.Instance.DrawOrbs(false);
			}
			break;
		}
		case Step.OpenCard:
		{
			Transform trans = (Transform)Instantiate(vopencard);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			last_selector = trans.GetComponent<Selector>();
			AddAnalytics("結果表示");
			break;
		}
		case Step.MessageInput:
		{
			MainDirectionalLight.Instance.ChangeMode(0);
			Transform trans = (Transform)Instantiate(vcreatemessage);
			trans.parent = Camera.main.transform;
			trans.position = Vector3.forward;
			trans.localEulerAngles = Vector3.zero;
			trans.localScale = Vector3.one;
			last_selector = trans.GetComponent<Selector>();
			
			AddAnalytics("メッセージ入力");
			break;
		}
		case Step.End:
		{
			MainDirectionalLight.Instance.ChangeMode(0);
			// Jumping to FirstSelect runs the whole menu transition inside this call, clearing the
			// history. The end analytics entry is therefore logged after the menu's own, and the
			// header set below reflects FirstSelect.
			step = Step.FirstSelect;
			AddAnalytics("結果表示終了");
			break;
		}
		}
		// Runs after every branch, including Loading and the nested transitions above, so the
		// header is set once per GoStep call.
		SetHeader();
	}
	
	/// <summary>
	/// Looks up the titles table for the row whose step column equals the enum name, e.g.
	/// "CategorySelect", and copies its title and note to the header. When no row matches, the
	/// header keeps its previous text. It reads the step through Instance, so it follows the
	/// singleton rather than this object.
	/// </summary>
	protected virtual void SetHeader() {
		ResourceStrings resstrs = LoadResourceStrings("titles");
		string key = StepDirector.Instance.step.ToString();
		foreach(ResourceHash resstr in resstrs) {
			if(resstr["step"] == key) {
				Header.Instance.title = resstr["title"];
				Header.Instance.note = resstr["note"];
				break;
			}
		}
	}
	
	/// <summary>
	/// Shared builder for the list-style menus: places the vhselector prefab under the camera at
	/// world (0, 0, 1) and returns its HSelector for the caller to configure or replace.
	/// </summary>
	HSelector CreateHSelecter() {
		Transform trans = (Transform)Instantiate(vhselector);
		trans.parent = Camera.main.transform;
		trans.position = Vector3.forward;
		trans.localEulerAngles = Vector3.zero;
		trans.localScale = Vector3.one;
		return trans.GetComponent<HSelector>();
	}
	
	/// <summary>
	/// If the step is already in the history, everything from its first occurrence on is cut before
	/// re-adding it, so revisiting a screen rewinds the history rather than growing it. Example:
	/// [FirstSelect, CategorySelect, SpreadSelect] plus CategorySelect gives [FirstSelect,
	/// CategorySelect].
	/// </summary>
	void AddStep(Step astep) {
		for(int i=0;i<this.steps.Count;i++){
			if(this.steps[i] == astep) {
				this.steps.RemoveRange(i, this.steps.Count-i);
				this.steps.Add(astep);
				return;
			}
		}
		this.steps.Add(astep);
	}
	
	public void ClearBacks() {
		this.steps.Clear();
	}
	
	/// <summary>
	/// Returns the step before the current one and removes both; the caller's step assignment
	/// re-adds the returned step through AddStep. With one entry or none it returns None and leaves
	/// the list unchanged. Example: [FirstSelect, CategorySelect, SpreadSelect] returns
	/// CategorySelect and leaves [FirstSelect].
	/// </summary>
	Step Back() {
		if(1 < this.steps.Count) {
			Step astep = this.steps[this.steps.Count-2];
			this.steps.RemoveAt(this.steps.Count-1);
			this.steps.RemoveAt(this.steps.Count-1);
			return astep;
		}
		return Step.None;
	}
	
	/// <summary>
	/// Returns false when there is no earlier step, so callers can tell whether navigation
	/// happened.
	/// </summary>
	public bool GoBack() {
		Step astep = Back();
		if(astep != Step.None) {
			this.step = astep;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Number of steps behind the current one: 0 on the top menu and -1 if the history is empty.
	/// </summary>
	public int GetBackNum() {
		return this.steps.Count-1;
	}
	
	/// <summary>
	/// Advances to the next enum step after the given number of seconds. The coroutine is started
	/// by name, so it can be stopped with StopCoroutine("next_step_wait").
	/// </summary>
	void NextStepWait(float timer) {
		StartCoroutine("next_step_wait", timer);
	}
	
	IEnumerator next_step_wait(float timer) {
		yield return new WaitForSeconds(timer);
		// Reads step when the wait ends, so if the step changed meanwhile it advances from the new
		// one.
		this.step = step+1;
	}
	
	/// <summary>
	/// Creates a dialog one unit in front of the camera along its local forward axis, inactive and
	/// queued. The caller fills it in, and LateUpdate activates it when no other dialog is showing.
	/// </summary>
	public Dialog AddDialog() {
		Transform trans = (Transform)Instantiate(vdialog);
		trans.parent = Camera.main.transform;
		trans.localPosition = Vector3.forward;
		trans.localScale = Vector3.one;
		trans.localEulerAngles = Vector3.zero;
		Dialog dialog = trans.GetComponent<Dialog>();
		dialog.gameObject.SetActive(false);
		this.dialogs.Add(dialog);
		return dialog;
	}
	
	Dialog last_dialog = null;
	/// <summary>
	/// Shows queued dialogs one at a time in the order they were added. last_dialog tests false
	/// once the shown dialog is destroyed, letting the next one in. Queued dialogs destroyed before
	/// their turn are dropped and the loop moves on.
	/// </summary>
	void LateUpdate() {
        while(0 < this.dialogs.Count) {
			if(last_dialog) { break; }
            last_dialog = this.dialogs[0];
            this.dialogs.Remove(last_dialog);
            if(last_dialog) {
                last_dialog.gameObject.SetActive(true);
            }
        }
	}
	
	/// <summary>
	/// Instantiates a card from the vcard prefab at the prefab's own transform, without parenting,
	/// and gives it the state; the caller places it.
	/// </summary>
	public Card CreateCard(CardState state) {
		Transform trans = (Transform)Instantiate(vcard);
		Card card = trans.GetComponent<Card>();
		card.state = state;
		return card;
	}
	

	
	/// <summary>
	/// Prefers a copy saved under ServerData.SERVER_TERMS_PATH with a .txt suffix, e.g. titles.txt,
	/// and parses it. When that returns null, it constructs ResourceStrings from the bare name
	/// instead.
	/// </summary>
	public static ResourceStrings LoadResourceStrings(string file_name) {
		ResourceStrings Strs = null;
		
		string data_file = (string)SavePath.DeSerialize(file_name+".txt", ServerData.SERVER_TERMS_PATH);
		if(data_file != null) {
			Strs = ResourceStrings.Parse(data_file);
		} else {
			Strs = new ResourceStrings(file_name);
		}
		return Strs;
	}

	/// <summary>
	/// Queues one screen-view record with the given title on the GoogleAnalytics singleton.
	/// </summary>
	public void AddAnalytics(string title) {
		GoogleAnalytics.GAScreen logpath = new GoogleAnalytics.GAScreen();
		logpath.title = title;
		GoogleAnalytics.Instance.Add(logpath);
	}

}
