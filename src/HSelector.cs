/*
 * Builds a vertical list of menu rows and lets the player drag it up and down. Start sizes the
 * collider to the screen, tweens the camera, registers the drag handler and launches start_anim.
 * start_anim creates one row per resource hash, stacks the rows downward under the Born child and
 * tracks their total height in inner_height. born_y_anim runs every frame, easing born_y toward
 * scroll_y, or toward a centring offset when all rows fit inside the collider (center_mode).
 * OnTouch turns a row's id into a step change, a dialog or a scene load, and EndAnim plays the
 * rows out and destroys the selector.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HSelector : Selector {

	public string menu_name = "HMenu";
	public string level;
	public float y_per = 0.5f;

	/// <summary>
	/// Each read calls Resources.Load with a path built from menu_name, so every CreateMenu call
	/// loads the prefab again.
	/// </summary>
	private Transform vmenu {
		get {
			var pf = (GameObject)Resources.Load("Menus/" + menu_name);
			return pf.transform;
		}
	}

	private Transform _born;
	/// <summary>
	/// Found by child name on first use and cached. Rows are parented here, so moving Born scrolls
	/// them all.
	/// </summary>
	public Transform born {
		get {
			if(!_born) {
				_born = transform.FindChild("Born");
			}
			return _born;
		}
	}

	protected List<HMenu> menus;

	private float _scroll_y;
	/// <summary>
	/// The resting scroll offset, written by the drag handler; born_y_anim eases toward it.
	/// </summary>
	public float scroll_y {
		get { return _scroll_y; }
		protected set { _scroll_y = value; }
	}
	
	/// <summary>
	/// Total height of the stacked rows. It is compared with the collider height to choose
	/// center_mode and to clamp scrolling.
	/// </summary>
	private float inner_height;
	bool center_mode;
	
	private void Start() {
		CameraFly.Instance.bounds_per = 0;
		PanelAssistant pa = GetComponent<PanelAssistant>();
	
		// colliderの大きさを変更
		Rect rct = pa.ScreenSize();
		Vector2 size = new Vector2(rct.width, rct.height);
		
		Vector2 col_size = pa.colliderSize;
		// Keeps the collider width and sets its height from the screen aspect. For example, a
		// 1080x1920 rect with width 10 gives height 17.78.
		col_size.y = size.y / size.x * col_size.x;
		pa.colliderSize = col_size;
		// Centring the collider half its height below the origin makes the panel span y 0 down to
		// -height, the same range end_anim tests.
		pa.colliderCenter = -Vector2.up * col_size.y / 2;
		
		pa.FitCamera();
		
		Vector3 lpos = transform.FindChild("MaskDown").localPosition;
		// MaskDown sits 25 units below the collider's bottom edge.
		lpos.y = -col_size.y - 25;
		transform.FindChild("MaskDown").localPosition = lpos;

		StartCoroutine("start_anim");
		
		{
			Transform tgt = CameraFly.Instance.CreateLookTarget(1f);
			// Running tweens on the look target and the camera are stopped first, so they don't
			// run alongside the new 2-second moves.
			iTween.Stop(tgt.gameObject);
			iTween.MoveTo(tgt.gameObject, iTween.Hash(
				"position", Vector3.up * 3,
				"time", 2f,
				"easetype", iTween.EaseType.easeInOutSine
			));
		
			iTween.Stop(CameraFly.Instance.gameObject);
			Vector3 campos = CameraFly.Instance.transform.position;
			campos.y = 4;
			iTween.MoveTo(CameraFly.Instance.gameObject, iTween.Hash(
				"position", campos,
				"time", 2f,
				"easetype", iTween.EaseType.easeInOutSine
			));
		}
		
		
		TouchSide ts = TouchSide.Attach(this);
		
		ts.OnMove(delegate(TouchSide.Event evt) {
			// While the rows are centred there is nothing to scroll, so the drag is refused.
			if(center_mode) { return false; }
		
			// born_y is moved directly, so the list follows the finger without easing. It is then
			// clamped to 0..inner_height minus collider height; for example, 30 and 17.78 allow 0
			// to 12.22.
			Vector3 move = transform.InverseTransformDirection(evt.frameVector);
			born_y += move.y;
			
			if(inner_height - col_size.y < born_y) {
				born_y = inner_height - col_size.y;
			}
			if(born_y < 0) {
				born_y = 0;
			}
			
			// Copying into scroll_y makes born_y_anim hold this position after release.
			scroll_y = born_y;
		
			return true;
		});
	
	}
	
	/// <summary>
	/// Subclasses return true to show the scroll border even when every row fits.
	/// </summary>
	protected virtual bool forceBorder { get { return false; } }
	

	
	/// <summary>
	/// Rows are built one at a time: each Make is awaited until maked is set, then a 0.15 s pause
	/// follows.
	/// </summary>
	private IEnumerator start_anim() {
		PanelAssistant pa = GetComponent<PanelAssistant>();
		
		StartCoroutine("born_y_anim");
		
		Vector2 first_size = Vector2.zero;
		List<ResourceHash> rhs = GetResourceHashes();
		
		float y = 0;
		menus = new List<HMenu>();
		int center_cnt = 0;
		
		foreach(ResourceHash rh in rhs) {
			HMenu menu = CreateMenu();
			menu.hash = rh;
			menu.Make();
			while(!menu.maked) { yield return 0; }
			menus.Add(menu);

			Vector2 size = menu.size;
			Vector2 center = menu.center;

			// The first row's size sets an estimate of inner_height that assumes every row has
			// that height. Each later row of another size corrects it by the difference. For
			// example, 4 hashes of height 2 give 8, and a third row of height 3 makes it 9.
			if(first_size == Vector2.zero) {
				first_size = size;
				inner_height = size.y * rhs.Count;
			}
			
			menu.transform.localPosition = Vector3.up * y;
			y -= size.y;
			
			if(first_size != size) {
				inner_height += size.y - first_size.y;
			}
			
			// center_mode is recomputed after each row. Three scroll-mode results in a row show
			// the border, and a centred result resets the count.
			center_mode = inner_height < pa.colliderSize.y;
			
			if(!center_mode) {
				++center_cnt;
				if(3 <= center_cnt) {
					ShowScrollBorder();
				}
			}
			else {
				center_cnt = 0;
			}

			yield return new WaitForSeconds(0.15f);
		}
		
		// After the last row, the border appears if scrolling is possible or a subclass forces it;
		// ShowScrollBorder ignores repeat calls.
		if(!center_mode || forceBorder) {
			ShowScrollBorder();
		}
	}
	
	/// <summary>
	/// Unlike start_anim, this sums each row's current size, so inner_height is exact. Rows are
	/// restacked from y 0 downward.
	/// </summary>
	public void ResizeMenus() {
		PanelAssistant pa = GetComponent<PanelAssistant>();
		int center_cnt = 0;
		// menusを並び直す
		inner_height = 0;
		float y = 0;
		
		foreach(HMenu menu in menus) {
			Vector2 size = menu.size;
			Vector2 center = menu.center;
			
			menu.transform.localPosition = Vector3.up * y;
			y -= size.y;
			
			inner_height += size.y;
		}
		
		center_mode = inner_height < pa.colliderSize.y;
		
		// Every row is re-stacked at once, so one scroll-mode result shows the border.
		if(!center_mode) {
			++center_cnt;
			if(1 <= center_cnt) {
				ShowScrollBorder();
			}
		}
		else {
			center_cnt = 0;
		}
	}
	
	bool border_drawed;
	/// <summary>
	/// border_drawed limits this to one run. It adds two ScrollBorder copies: one at the collider's
	/// top (origin) and one at its bottom (minus collider height).
	/// </summary>
	void ShowScrollBorder() {
		if(border_drawed) { return; }
		border_drawed = true;
	
		PanelAssistant pa = GetComponent<PanelAssistant>();
		GameObject prefab = Resources.Load<GameObject>("Menus/ScrollBorder");
	
		{
			GameObject obj = (GameObject)Instantiate(prefab);
			obj.transform.parent = transform;
			obj.transform.localEulerAngles = Vector3.zero;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
		}
		
		{
			GameObject obj = (GameObject)Instantiate(prefab);
			obj.transform.parent = transform;
			obj.transform.localEulerAngles = Vector3.zero;
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition += -Vector3.up * pa.colliderSize.y;
		}
	}
	
	float born_y;
	/// <summary>
	/// Loops for the selector's whole life. In center mode the target is minus half the unused
	/// space; for example, collider 17.78 and rows 8 give -4.89. Lerp with deltaTime*3 closes about
	/// 5% of the gap per frame at 60 fps.
	/// </summary>
	IEnumerator born_y_anim() {
		PanelAssistant pa = GetComponent<PanelAssistant>();
	
		while(true) {
			float end_y = scroll_y;
			
			if(center_mode) {
				end_y = -(pa.colliderSize.y - inner_height) / 2;
			}
			
			born_y = Mathf.Lerp(born_y, end_y, Time.deltaTime * 3);
			
			Vector3 npos = Vector3.up * born_y;
			born.localPosition = npos;
			
			yield return 0;
		}
	}
	
	/// <summary>
	/// Keeps rows of the "menu" table whose level equals this selector's level, then drops rows
	/// that depend on reward visibility, language count, category lists or monthly purchase state.
	/// </summary>
	protected virtual List<ResourceHash> GetResourceHashes() {
		ResourceStrings rs = StepDirector.LoadResourceStrings("menu");

		var arr = new List<ResourceHash>();
		
		foreach(ResourceHash rh in rs) {
			if(rh["level"] == level) {
				// For reward rows, visibility is checked with "-reward" removed from the id.
				if(0 <= rh["id"].IndexOf("-reward")) {
					string rh_id = rh["id"].Replace("-reward", string.Empty);
					if(!Reward.Instance.CanVisibleRwd(rh_id)) {
						continue;
					}
				}
				
				if(rh["id"] == "language" && ResourceStrings.language_resourcestrings.Length <= 1) {	// 複数言語対応していないなら
					continue;
				}
				if(rh["id"] == "category" && Category.List(0).Count == 0) {
					continue;
				}
				if(rh["id"] == "event" && Category.List(1).Count == 0) {
					continue;
				}
				if(rh["id"] == "monthly" && PurchaseDirector.Instance.is_monthly) {
					continue;
				}
				if(rh["id"] == "history" && PurchaseDirector.Instance.is_monthly) {
					continue;
				}
				if(rh["id"] == "calendar" && !PurchaseDirector.Instance.is_monthly) {
					continue;
				}
				
				arr.Add(rh);
			}
		}
		
		return arr;
	}
	
	bool touched = false;
	protected bool ended;
	/// <summary>
	/// Only the first touch on this selector that changes the step is acted on. A touch that opens
	/// the offerwall or a dialog leaves this screen as it is, so the next touch is acted on too.
	/// </summary>
	public virtual void OnTouch(HMenu menu) {
		if(ended) { return; }
		if(touched) { return; }
		// touched is set before the switch. Cases that only open a reward page or a dialog clear
		// it again below.
		touched = true;
		
		switch(menu.hash["id"]) {
		case "category":
			StepDirector.Instance.event_type = 0;		// カテゴリーを選びに行くのだから、そこの周りもカテゴリーから選ぶ
			StepDirector.Instance.step = StepDirector.Step.CategorySelect;
			break;
		case "event":
			StepDirector.Instance.event_type = 1;
			StepDirector.Instance.step = StepDirector.Step.CategorySelect;
			break;
		case "spread":
			StepDirector.Instance.event_type = 0;
			// Spread selection starts with no category or subcategory chosen.
			StepDirector.Instance.category = null;
			StepDirector.Instance.subcategory = null;
			StepDirector.Instance.step = StepDirector.Step.SpreadSelect;
			break;
		case "store":
			StepDirector.Instance.step = StepDirector.Step.StoreSelect;
			break;
		case "monthly":
			StepDirector.Instance.step = StepDirector.Step.Monthly;
			break;
		case "calendar":
			// The calendar always opens with its date fields and scroll reset to 0.
			StepDirector.Instance.calendar_year = 0;
			StepDirector.Instance.calendar_month = 0;
			StepDirector.Instance.calendar_day = 0;
			StepDirector.Instance.calendar_scroll_y = 0f;
			StepDirector.Instance.step = StepDirector.Step.Calendar;
			break;
		case "appc-reward":
			Reward.Instance.OpenAppcReward("rew_crystal_1");
			touched = false;
			break;
		case "appdriver-reward":
			Reward.Instance.OpenAppDRwd();
			touched = false;
			break;
		case "history":
			StepDirector.Instance.step = StepDirector.Step.HistorySelect;
			break;
		case "etc":
			StepDirector.Instance.step = StepDirector.Step.EtcSelect;
			break;
		case "language":
			StepDirector.Instance.step = StepDirector.Step.LanguageSelect;
			break;
		case "sound":
			StepDirector.Instance.step = StepDirector.Step.SoundSelect;
			break;
		case "help":
			StepDirector.Instance.step = StepDirector.Step.HelpSelect;
			break;
		case "agreement":
			StepDirector.Instance.step = StepDirector.Step.Agreement;
			break;
		case "privacy":
			{
				Dialog dlg = StepDirector.Instance.AddDialog();
				dlg.text = UIString.Get("privacy");
				dlg.OnSubmit(
					UIString.Get("open"),
					delegate() {
						Application.OpenURL(UIString.Get("privacy-url"));
						return true;
					}
				);
				dlg.OnCancel(UIString.Get("cancel"));
			}
			touched = false;
			break;
		case "information":
			StepDirector.Instance.step = StepDirector.Step.Information;
			break;
		case "title":
			// Reloads the stage scene instead of changing the step.
			Application.LoadLevel("stage");
			break;
		case "reset":
			{
				Dialog dlg = StepDirector.Instance.AddDialog();
				dlg.text = UIString.Get("reset");
				dlg.OnSubmit(
					UIString.Get("reset-submit"),
					delegate() {
						// Data is reset only on submit, and the stage scene is then reloaded;
						// cancel changes nothing.
						Data.Reset();
						Application.LoadLevel("stage");
						return true;
					}
				);
				dlg.OnCancel(UIString.Get("cancel"));
			}
			touched = false;
			break;
		}
	}
	/// <summary>
	/// Instantiates the row prefab under Born with an identity local transform. The caller sets
	/// hash, calls Make and positions the row.
	/// </summary>
	public HMenu CreateMenu() {
		Transform t = (Transform)Instantiate(vmenu);
		t.parent = born;
		t.localEulerAngles = Vector3.zero;
		t.localScale = Vector3.one;
		t.localPosition = Vector3.zero;
	
		HMenu menu = t.GetComponent<HMenu>();
		
		return menu;
	}	
	
	
	
	public override void EndAnim() {
		if(ended) { return; }
		// ended makes the exit run once and also blocks any later OnTouch.
		ended = true;
		StartCoroutine("end_anim");
	}
	
	private IEnumerator end_anim() {
		// Stopping start_anim keeps new rows from appearing during the exit.
		StopCoroutine("start_anim");
		
		{
			foreach(ScrollBorder sb in GetComponentsInChildren<ScrollBorder>()) {
				sb.EndAnim();
			}
		}
	
		if(menus != null) {
			PanelAssistant pa = GetComponent<PanelAssistant>();
			Vector3 colsize = pa.colliderSize;
		
			// A row is visible when its collider bounds overlap the local range 0 to minus
			// collider height. Visible rows play their end animation 0.1 s apart, and the rest are
			// destroyed at once.
			foreach(HMenu menu in menus) {
				// 端に引っかかったやつは消す
				bool visible_flag = false;
				Bounds cbounds = menu.collider.bounds;
				Vector3 lmin_pos = transform.InverseTransformPoint(cbounds.min);
				Vector3 lmax_pos = transform.InverseTransformPoint(cbounds.max);

				if(lmin_pos.y <= 0 && -colsize.y <= lmax_pos.y) {
					visible_flag = true;
				}
				
				if(visible_flag) {
					menu.EndAnim();
					yield return new WaitForSeconds(0.1f);
				}
				else {
					Destroy(menu.gameObject);
				}
			}
		}
		
		// After a final half-second wait the selector destroys itself.
		yield return new WaitForSeconds(0.5f);
		
		Destroy(gameObject);
	}
}
