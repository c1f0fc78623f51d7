/*
 * Marks a spot where a card will land with a small two-faced quad. It stays hidden until StartAnim
 * drops it into place from a random offset and tilt, and EndAnim stops and hides it. Make must run
 * before StartAnim, since it records the local pose the tweens return to.
 */
using UnityEngine;

public class CardPlace : MonoBehaviour {
	
	bool animate_flag=false;
	
	/// <summary>
	/// Built by the first Make and shared by every instance.
	/// </summary>
	static Mesh shared_mesh=null;
	
	bool _visible=true;
	public bool visible
	{
		get{return _visible;}
		set{
			bool old=_visible;
			_visible=value;
			if(old!=_visible){
				renderer.enabled=_visible;
			}
		}
	}
	
	void Awake()
	{
		// _visible starts true, so this change disables the renderer.
		visible=false;
	}
	Vector3 lpos=Vector3.zero;
	Vector3 leuler=Vector3.zero;
	
	public void Make()
	{
		MeshHelper mh=MeshHelper.Attach(this);
		if(shared_mesh==null){
			mh.MultiplyMesh(2,delegate(int idx,ref Vector3 rotate,ref Vector3 pos,ref Vector3 scale,ref Vector2[] uvs){
				// Each face uses half the texture width. The front uses the left half; the back,
				// turned 180 degrees about Z, uses the right half.
				scale=new Vector3(0.58f,1,1)*0.1f;
				for(int i=0;i<uvs.Length;i++){
					uvs[i].x*=0.5f;
				}
				if(idx==1){
					rotate=Vector3.forward*180;
					for(int i=0;i<uvs.Length;i++){
						uvs[i].x+=0.5f;
					}
				}
			});
			shared_mesh=mh.mesh;
		}
		mh.mesh=shared_mesh;
		lpos=transform.localPosition;
		leuler=transform.localEulerAngles;
	}
	
	public void StartAnim()
	{
		// Ignored while already animating; EndAnim re-arms it.
		if(!animate_flag){
			animate_flag=true;
			iTween.Stop(gameObject);
			// Starts 0.2 to 0.25 above its spot. The move and the turn each pick their own 1 to 2
			// second duration.
			transform.localPosition=lpos+new Vector3(Random.Range(-0.01f,0.01f),Random.Range(0.2f,0.25f),Random.Range(-0.01f,0.01f));
			transform.localEulerAngles=new Vector3(Random.Range(-90f,80f),Random.Range(-180f,180f),Random.Range(-10f,10f));
			iTween.MoveTo(gameObject,iTween.Hash(
				"position" ,lpos
				,"time"     ,Random.Range(1f,2f)
				,"islocal"  ,true
				,"easetype" ,iTween.EaseType.easeInOutQuad
			));
			iTween.RotateTo(gameObject,iTween.Hash(
				"rotation" ,leuler
				,"time"     ,Random.Range(1f,2f)
				,"islocal"  ,true
				,"easetype" ,iTween.EaseType.easeOutQuad
			));
			MeshAlpha.StopInChildren(this);
			MeshHelper.Attach(this).Color(Color.white);
			MeshAlpha.Fade(this,-1,1);
			visible=true;
		}
	}
	public void EndAnim()
	{
		if(animate_flag){
			animate_flag=false;
			iTween.Stop(gameObject);
			visible=false;
		}
	}
}
