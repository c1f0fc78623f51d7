/*
 * Fades in a text entry panel and wires the Footer's next and back buttons to it. In Edit mode,
 * back restores the previous back hook, leaves both calendar selectors and fades out; next does
 * the same after passing the text to submitCallback. In Create mode, next submits the text and
 * moves StepDirector to End.
 */
using UnityEngine;
using UnityEngine.UI;

// スマートフォンに入力を促すパネル
public class MessageInput : MonoBehaviour {
	private static MessageInput me = null;
	
	public static MessageInput Instance {
		get {
			return me;
		}
	}
	
	public enum Mode {
		Edit,
		Create,
	}
	
	private InputField ifield;
	
	private string _text;
	
	public Mode mode;
	
	/// <summary>
	/// Reads the live field when present, otherwise the stored copy; writing null stores an empty
	/// string.
	/// </summary>
	public string text {
		get {
			if(ifield) return ifield.text;
			return _text;
		}
		set {
			_text = value;
			if(null==_text) _text = string.Empty;
			if(ifield) ifield.text = _text;
		}
	}
	public delegate void SubmitCallback(string text);
	public SubmitCallback submitCallback;
	
	private EaseFunction alpha_func;
	
	void Awake() {
		me = this;
		ifield = GetComponentInChildren<InputField>();
	}

	// Use this for initialization
	void Start () {
		ifield = GetComponentInChildren<InputField>();
		
		ifield.Select();
		ifield.ActivateInputField();
		
		ifield.placeholder.GetComponent<Text>().text = UIString.Get("edit-placeholder");
		
		// Reapplies any text stored earlier so the field shows it.
		if(null!=_text) text = _text;
		
		
		if(mode == Mode.Edit) {
			Footer.Instance.back_enabled = true;
			// The Footer's existing back hook is captured here so both handlers below can
			// reinstall it when the panel closes.
			TouchSide.EventFunc hook_back_touch = Footer.Instance.hook_back_touch;
			Footer.Instance.hook_back_touch = delegate(TouchSide.Event evt) {		// UI焼き込み部分の戻るボタン
				Footer.Instance.SetNext(null,null);
				Footer.Instance.hook_back_touch = hook_back_touch;		// 一度戻して、呼び出し元の関数を呼び出すことで、ループを防ぐ
				
				CalendarHistoryHSelector.Instance.Escape(false);
				CalendarSelector.Instance.Escape(false);
				
				EndAnim();
				
				return true;
			};
			Footer.Instance.SetNext(UIString.Get("edit-ok"),
				delegate(TouchSide.Event evt) {
					submitCallback(text);
					
					Footer.Instance.SetNext(null,null);
					Footer.Instance.hook_back_touch = hook_back_touch;		// 一度戻して、呼び出し元の関数を呼び出すことで、ループを防ぐ
					
					CalendarHistoryHSelector.Instance.Escape(false);
					CalendarSelector.Instance.Escape(false);
					
					EndAnim();
					return true;}
			);
		} else {
			Footer.Instance.SetNext(UIString.Get("edit-ok"),
				delegate(TouchSide.Event evt) {
					submitCallback(text);
					
					// この辺、次画面で処理をさせた方がきちんとしているかもしれないが、
					// 今回はここでstepをいじってしまう
					Footer.Instance.SetNext(null,null);
					
					StepDirector.Instance.step = StepDirector.Step.End;
					return true;}
			);
		}
		
		alpha_func = EaseFunction.Ease(
			this,(float val)=>SetAlpha(val),0,1,0.5f,
			iTween.EaseType.easeInOutCirc);
	}
	
	public void SetAlpha(float alpha) {
		CanvasRenderer alpha_cr = GetComponentInChildren<CanvasRenderer>();
		
		alpha_cr.SetAlpha(alpha);
		
		foreach(Text text in GetComponentsInChildren<Text>()) {
			Color col = text.color;
			col.a = alpha;
			text.color = col;
		}
	}
	
	public void EndAnim() {
		alpha_func = EaseFunction.Ease(
			this,(float val)=>SetAlpha(val),1,0,0.5f,
			iTween.EaseType.easeInOutCirc);
		
		// Destroy is timed to the 0.5-second fade, so the panel disappears as its alpha reaches
		// zero.
		Destroy(gameObject,0.5f);
	}
}
