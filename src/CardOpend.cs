/*
 * Makes a dealt card touchable and animates it between three poses kept in open_type: 0 at its
 * spread position, 1 enlarged in front of the camera, 2 on the OpenCard panel. Touches step
 * through these states together with OpenCard.Instance. Make must run first, because it records
 * the resting pose that close_anim returns to. It also removes the rigidbody so physics does not
 * fight the tweens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardOpend : MonoBehaviour {
	
	/// <summary>
	/// Looked up on every access.
	/// </summary>
	public Card card{get{return GetComponent<Card>();}}
	public SpreadData.CardPosition card_position=null;
	
	Vector3 ipos=Vector3.zero;
	Vector3 ieuler=Vector3.zero;
	
	public int open_type=0;
	public void Make()
	{
		ipos=transform.position;
		ieuler=transform.eulerAngles;
		TouchSide ts=TouchSide.Attach(this);
		collider.enabled=true;
		Destroy(rigidbody);
		ts.OnTouch(on_touch);
	}
	/// <summary>
	/// Always reports the touch as handled.
	/// </summary>
	bool on_touch(TouchSide.Event evt)
	{
		if(open_type==0){
			//回転と、移動
			card.zoom=true;
			OpenCard.Instance.Open(this);
		}else	if(open_type==1){
			OpenCard.Instance.SecondOpen();
			SecondOpen();
		}else	if(open_type==2){
			SecondClose();
		}
		return true;
	}
	public void Open()
	{
		if(open_type==0){
			StartCoroutine("open_anim");
			// Set at once, so a second Open before the tween starts does nothing.
			open_type=1;
		}
	}
	
	IEnumerator open_anim()
	{
		yield return 0;
		// Parented to the camera so the local targets follow it.
		transform.parent=CameraFly.Instance.transform;
		iTween.MoveTo(gameObject,iTween.Hash(
			 "position",OpenCard.Instance.backpanel.card_center_in_camera
			,"islocal",true
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		// The card mesh is HEIGHT_SCALE units tall, so dividing makes it card_height units;
		// card_height 1 gives scale 0.2.
		iTween.ScaleTo(gameObject,iTween.Hash(
			 "scale",Vector3.one*OpenCard.Instance.backpanel.card_height/Card.HEIGHT_SCALE
			,"islocal",true
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		// Reversed cards turn 180 degrees about Z to show upside down.
		iTween.RotateTo(gameObject,iTween.Hash(
			 "rotation",Vector3.forward*(card.state.reverse?180:0)
			,"islocal",true
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		// Switches the layer shortly before the 1 second tweens end.
		yield return new WaitForSeconds(0.8f);
		card.frontLayer=LayerMask.NameToLayer("CardLarge");
	}
	
	public void Close()
	{
		if(open_type==1){
			StartCoroutine("close_anim");
			open_type=0;
		}
	}
	
	IEnumerator close_anim()
	{
		yield return 0;
		transform.parent=null;
		iTween.MoveTo(gameObject,iTween.Hash(
			 "position",ipos
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		iTween.ScaleTo(gameObject,iTween.Hash(
			 "scale",Vector3.one
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		iTween.RotateTo(gameObject,iTween.Hash(
			 "rotation",ieuler
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		// The overlay is hidden after 0.1 s, while the card is still flying back.
		yield return new WaitForSeconds(0.1f);
		card.zoom=false;
		card.frontLayer=LayerMask.NameToLayer("Card");
	}
	
	
	
	
	public void SecondOpen()
	{
		// Unlike Open, this does not check the current state.
		open_type=2;
		StartCoroutine("second_anim");
	}
	
	IEnumerator second_anim()
	{
		yield return 0;
		transform.parent=OpenCard.Instance.transform;
		iTween.MoveTo(gameObject,iTween.Hash(
			"position",Vector3.zero
			,"islocal",true
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		iTween.ScaleTo(gameObject,iTween.Hash(
			"scale",Vector3.one*((BoxCollider)OpenCard.Instance.collider).size.y/Card.HEIGHT_SCALE
			,"islocal",true
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
		iTween.RotateTo(gameObject,iTween.Hash(
			"rotation",Vector3.forward*(card.state.reverse?180:0)
			,"islocal",true
			,"time",1f
			,"easetype",iTween.EaseType.easeOutQuad
		));
	}
	
	public void SecondClose()
	{
		open_type=1;
		OpenCard.Instance.SecondClose();
		// Replays open_anim to fly back to the camera slot.
		StartCoroutine("open_anim");
	}
}
