/*
 * Shows the menu's four arrow controls and routes touches on them to assignable callbacks. Start
 * hooks every child TouchSide and scales the up and down arrows for the screen's aspect. Update
 * plays or shows each arrow only while show is true and its callback is set. downMode slides the
 * side arrows down or back with an ease.
 */
using UnityEngine;

public class MenuUI : MonoBehaviour
{
	public bool show;
	
	private static MenuUI me = null;
	public static MenuUI Instance {
		get {
			return me;
		}
	}
	
	public TouchSide.EventFunc on_left;
	public TouchSide.EventFunc on_right;
	public TouchSide.EventFunc on_up;
	public TouchSide.EventFunc on_down;

	private Transform left_arrow;
	private Transform right_arrow;
	private Transform up_arrow;
	private Transform down_arrow;
	private EaseFunction down_anim;
	private bool _downMode = false;
	public bool downMode
	{
		get {
			return _downMode;
		}
		set {
			// Setting the same value does nothing, so no ease restarts. A change stops the running
			// ease and moves both side arrows' Y from the current height to -2 or 0 over one
			// second.
			if(_downMode==value) return;
			_downMode = value;
			
			if(down_anim) down_anim.Stop();
			down_anim = EaseFunction.Ease(this,
				(float val)=>{
					Vector3 l_pos = left_arrow.localPosition;
					l_pos.y = val;
					left_arrow.localPosition = l_pos;
					
					l_pos = right_arrow.localPosition;
					l_pos.y = val;
					right_arrow.localPosition = l_pos;
				},
				left_arrow.localPosition.y,
				_downMode?-2:0,1.0f,_downMode?iTween.EaseType.easeOutQuart:iTween.EaseType.easeInQuart
			);
		}
	}

	void Awake() {
		me = this;
		
		show = false;
	}

	// Use this for initialization
	void Start () {
		foreach(Renderer o in GetComponentsInChildren<Renderer>()) {
			o.sortingOrder ++;
		}
		
		TouchSide[] sides = GetComponentsInChildren<TouchSide>();
		
		foreach(TouchSide side in sides) {
			side.OnTouch(on_touch);
			side.OnDown((TouchSide.Event evt)=>{
				if(!show) return false;
				return true;
			});
		}
		
		PanelAssistant passist = GetComponent<PanelAssistant>();
		Rect rect = passist.ScreenSize();
		
		// The up and down arrow heights are scaled by 0.6 times height over width; for example, a
		// 1920 by 1080 rect gives 0.3375.
		float fix = 0.6f * rect.height / rect.width;
		
		left_arrow = transform.FindChild("LeftArrow");
		right_arrow = transform.FindChild("RightArrow");
		up_arrow = transform.FindChild("UpArrow");
		down_arrow = transform.FindChild("DownArrow");
		
		Vector3 pos = Vector3.one;
		
		pos = up_arrow.localPosition;
		pos.y *= fix;
		up_arrow.localPosition = pos;
		
		pos = down_arrow.localPosition;
		pos.y *= fix;
		down_arrow.localPosition = pos;
	}

	// Update is called once per frame
	void Update () {
		if(null!=on_left && show) {
			left_arrow.GetComponent<ParticleSystem>().Play();
		} else {
			left_arrow.GetComponent<ParticleSystem>().Stop();
		}
		if(null!=on_right && show) {
			right_arrow.GetComponent<ParticleSystem>().Play();
		} else {
			right_arrow.GetComponent<ParticleSystem>().Stop();
		}
		up_arrow.gameObject.SetActive( null!=on_up && show);
		down_arrow.gameObject.SetActive( null!=on_down && show);
	}
	
	private bool on_touch(TouchSide.Event evt) {
		if(!show) return false;
		
		// The hit collider's object name picks the callback. A name with no match, or an arrow
		// whose callback is unset, falls through and returns true.
		switch(evt.FirstHit.collider.gameObject.name) {
			case "LeftArrow":
				if(null!=on_left) return on_left(evt);
				break;
			case "RightArrow":
				if(null!=on_right) return on_right(evt);
				break;
			case "UpArrow":
				if(null!=on_up) return on_up(evt);
				break;
			case "DownArrow":
				if(null!=on_down) return on_down(evt);
				break;
		}
		return true;
	}
}
