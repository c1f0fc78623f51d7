/*
 * Runs the card-opening screen. Start fades in the spotlight, points every card shadow at it and
 * takes CameraFly's look target. While no card is open, drags move the camera and Update pulls it
 * into an allowed zone. Open lifts the look target, attaches a BackPanel to the camera and hooks
 * back to Close. EndAnim scatters the cards, fades markers and light, and destroys the screen
 * after half a second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OpenCard : Selector {
	private static OpenCard me = null;
	
	public BackPanel backpanel {
		get; private set;
	}
	
	public static OpenCard Instance {
		get {
			return me;
		}
	}
	
	public Transform vbackpanel;

	private Transform tlight;
	
	void Awake() {
		me = this;
	}
	
	private Transform camera_target;
	
	
	private string header_note;
	
	// Use this for initialization
	void Start () {
		Footer.Instance.back_enabled = false;
		StartCoroutine("start_anim");
		
		TouchSide.Attach(this).OnMove(delegate(TouchSide.Event evt) {
				if(!opend_card) {
					Vector3 delta = evt.frameVector;
					// Only the vertical drag is used. It is scaled by the ratio of the camera's to
					// the card's squared distance from the look target, times two, so a camera
					// twice as far as the card moves eight times the drag, in the opposite
					// direction.
					delta.x = 0;
					
					if(!camera_target) return false;
					
					float camera_cast = (CameraFly.Instance.transform.position-camera_target.position).sqrMagnitude;
					float card_cast = (transform.position-camera_target.position).sqrMagnitude;
					Vector3 pos = CameraFly.Instance.transform.position;
					pos -= delta * (camera_cast/card_cast) * 2;
					CameraFly.Instance.transform.position = pos;
					return true;
				}
				return false;
			});

	}
	
	void Update() {
		if(!opend_card) {
			
			
			Vector3 cpos = CameraFly.Instance.transform.position;
			
			Vector3 set_pos = cpos;
			
			// The clamped point keeps x at 0, y at least 6 and z at most -4. Lerping from it
			// toward the current position by deltaTime lands close to it; at 60 fps the result is
			// only 1/60 of the way back, so the correction is almost immediate.
			set_pos.x = 0;
			
			if(set_pos.y < 6) {
				set_pos.y = 6;
			}
			
			if(-4 < set_pos.z) {
				set_pos.z = -4;
			}
			
			CameraFly.Instance.transform.position = Vector3.Lerp(set_pos,cpos,Time.deltaTime);
			
			
		}
	}
	
	protected IEnumerator start_anim() {
		tlight = transform.FindChild("OpenCardSpotlight");
		LightFly.Attach(tlight).FadeIn(1);
				
		foreach(GameObject oshadow in GameObject.FindGameObjectsWithTag("Shadow")) {
			oshadow.GetComponent<CardShadow>().light = tlight;
		}

		camera_target = CameraFly.Instance.look_target;
		
		CameraFly.Instance.bounds_per = 0.5f;
		
		yield break;
	}
	
	
	
	#region CardOpend
	
	
	
	private CardOpend opend_card;
	
	public void Open(CardOpend card_opend) {
		if(!opend_card) {
			// The header note is saved and cleared here, and it is restored only by a type 1
			// Close.
			header_note = Header.Instance.note;
			Header.Instance.note = null;
			
			CameraFly.Instance.bounds_per = 0;
			StopCoroutine("closed_wait");
			
			iTween.MoveTo(camera_target.gameObject,iTween.Hash(
				"position", Vector3.up * 10,
				"time", 1.0f, "easetype", iTween.EaseType.easeOutQuad
				));
			opend_card = card_opend;
			
			Transform obackpanel = 
				(Transform)Instantiate(vbackpanel);
			
			obackpanel.parent = CameraFly.Instance.transform;
			obackpanel.localEulerAngles = Vector3.zero;
			obackpanel.localScale = Vector3.one;
			obackpanel.localPosition = Vector3.forward;
			
			backpanel = obackpanel.GetComponent<BackPanel>();
			backpanel.card_result = card_opend.card.result;
			backpanel.card_position = card_opend.card_position;
			
			card_opend.Open();
			
			Footer.Instance.back_enabled = true;
			Footer.Instance.hook_back_touch = delegate(TouchSide.Event evt) {
				if(opend_card) {
					Close();
				}
				
				return true;
			};
			Footer.Instance.SetNext(null,null);
		}
	}
	
	public void Close() {
		// open_type decides the close: 1 fully closes the card and sets the end button, and 2 only
		// closes the second stage. Any other value does nothing.
		if(opend_card.open_type == 1) {
			Header.Instance.note = header_note;
			StartCoroutine("closed_wait");
			
			iTween.MoveTo(camera_target.gameObject,iTween.Hash(
				"position", Vector3.up * 2,
				"time", 1.0f, "easetype", iTween.EaseType.easeOutQuad
				));
			
			backpanel.Close();
			opend_card.Close();
			opend_card = null;
			
			Footer.Instance.back_enabled = false;
			// The end button picks the next step: MessageInput for a monthly purchase with a
			// result spread, Calendar for a monthly purchase with a calendar year, otherwise End.
			Footer.Instance.SetNext(UIString.Get("end"),
				delegate(TouchSide.Event evt) {
					if(PurchaseDirector.Instance.is_monthly && StepDirector.Instance.result_spreadp != null) {
						StepDirector.Instance.step = StepDirector.Step.MessageInput;
					}
					else if(PurchaseDirector.Instance.is_monthly && StepDirector.Instance.calendar_year != 0) {
						StepDirector.Instance.step = StepDirector.Step.Calendar;
					}
					else {
						StepDirector.Instance.step = StepDirector.Step.End;
					}
						
					
					
					return true;
				});
			Footer.Instance.hook_back_touch = null;
		}
		else if(opend_card.open_type == 2) {
			opend_card.SecondClose();
		}
		
		
	}
	
	protected IEnumerator closed_wait() {
		yield return new WaitForSeconds(1);
		// If EndAnim ran during the one-second wait, the camera bounds stay at zero.
		if(ended) yield break;
		CameraFly.Instance.bounds_per = 0.5f;
	}
	#endregion
	
	#region BackPanel
	
	public void SecondOpen() {
		backpanel.SecondOpen();
	}
	public void SecondClose() {
		backpanel.SecondClose();
	}
	
	
	#endregion BackPanel
	
	
	
	#region End
	
	private bool ended = false;
	
	public override void EndAnim() {
		// The ended flag makes repeat calls do nothing, and it also stops closed_wait from
		// restoring the bounds.
		if(ended) return;
		ended = true;
		
		CameraFly.Instance.bounds_per = 0.0f;
		CameraFly.Instance.look_target = null;
		
		Footer.Instance.SetNext(null,null);

		foreach(GameObject oshadow in GameObject.FindGameObjectsWithTag("Shadow")) {
			CardShadow shadow = oshadow.GetComponent<CardShadow>();
			if(shadow) {
				// Each card rises 6 to 7 units and spins over the same 1.5 to 2.5 seconds its
				// shadow uses to fade out.
				float delay_time = 1.5f + Random.Range(0.0f,1.0f);
				shadow.DeleteOut(delay_time);
				iTween.MoveTo(shadow.card.gameObject,iTween.Hash(
					"position",shadow.card.position + Vector3.up * Random.Range(6.0f,7.0f),
					"time",delay_time,"easetype",iTween.EaseType.easeOutSine));
				iTween.RotateTo(shadow.card.gameObject,iTween.Hash(
					"rotation",shadow.card.eulerAngles + new Vector3(90.0f,Random.Range(-720.0f,720.0f),0),
					"time",delay_time,"easetype",iTween.EaseType.easeInOutSine));
			}
		}
		foreach(GameObject o in GameObject.FindGameObjectsWithTag("Marker")) {
			MeshAlpha.FadeWithWord(o.transform,0,0.5f);
			Destroy(o,0.5f);
		}
		
		LightFly.Attach(tlight).FadeDestroy(0.5f);
		MeshAlpha.FadeWithWord(this,0,0.5f);
		
		StartCoroutine("end_wait");
	}
	
	protected IEnumerator end_wait() {
		Destroy(GetComponent<PanelAssistant>());
		
		transform.parent = null;
		
		yield return new WaitForSeconds(0.5f);
		
		Destroy(gameObject);
		
		yield break;
	}
	#endregion End
}
