/*
 * Moves the camera so a box of interest stays framed, keeps it aimed at an optional look target,
 * and adds an optional sine drift. AddBounds grows the box, and each LateUpdate MoveBounds pushes
 * the camera along its view line until the box's farthest projected corner nears the viewport
 * edge. LookAt then aims the camera, and the resulting angles, with the target's roll, go to
 * Floor.Instance. While a target is set, the target_z coroutine rolls it toward the camera's
 * sideways speed, so the camera banks as it moves. The last CameraFly to Awake becomes Instance.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;

public class CameraFly : MonoBehaviour
{
	Transform _look_target=null;
	public Transform look_target{
		get{return _look_target;}
		// Changing the target restarts the roll coroutine. Clearing it destroys the previous
		// target's GameObject, so the camera owns whatever target it is given. Setting the same
		// value again does nothing.
		set{
			Transform tmp=_look_target;
			_look_target=value;
			if(_look_target!=tmp){
				StopCoroutine("target_z");
				if(_look_target){
					StartCoroutine("target_z");
				}else{
					Destroy(tmp.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// Share of the framing error corrected each LateUpdate; 0 or less turns framing off.
	/// </summary>
	public float bounds_per=0;
	public Vector3 floating_speed=Vector3.zero;
	public Vector3 floating_distance=Vector3.zero;
	
	float floating_timer;
	public Bounds bounds=new Bounds(Vector3.up*0.5f,Vector3.one);
	
	static CameraFly me=null;
	public static CameraFly Instance{
		get{return me;}
	}
	
	void Awake()
	{
		me=this;
	}
	
	void Update()
	{
		// Each added step is the time derivative of floating_distance*sin(timer*speed), so every
		// axis oscillates with amplitude floating_distance around where it started. An axis with
		// zero speed stays put.
		if(floating_speed!=Vector3.zero && floating_distance!=Vector3.zero){
			floating_timer+=Time.deltaTime;
			transform.localPosition+=new Vector3(
				floating_distance.x*Mathf.Cos(floating_timer*floating_speed.x)*Time.deltaTime*floating_speed.x
				,floating_distance.y*Mathf.Cos(floating_timer*floating_speed.y)*Time.deltaTime*floating_speed.y
				,floating_distance.z*Mathf.Cos(floating_timer*floating_speed.z)*Time.deltaTime*floating_speed.z
			);
		}
	}
	
	public void MoveBounds()
	{
		float per=bounds_per;
		Vector3 lv=-Vector3.forward;
		// lv is the line the camera moves along: toward the look target if one is set, else the
		// camera's forward.
		if(look_target){
			Vector3 ltp=look_target.position;
			Vector3 tp=transform.position;
			lv=(ltp-tp).normalized;
		}else{
			lv=transform.rotation*Vector3.forward;
		}
		float lengh=0;
		Vector3 pos;
		// Each corner is projected to viewport space and shifted so the center is 0. Then
		// max(|x|,|y|)/0.5 is 1 at the viewport edge, and lengh keeps the largest of the eight
		// corners; a corner at x=0.9 gives 0.8.
		pos=camera.WorldToViewportPoint(new Vector3(bounds.max.x,bounds.max.y,bounds.max.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.max.x,bounds.max.y,bounds.min.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.max.x,bounds.min.y,bounds.min.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.max.x,bounds.min.y,bounds.max.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.min.x,bounds.max.y,bounds.max.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.min.x,bounds.max.y,bounds.min.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.min.x,bounds.min.y,bounds.min.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		pos=camera.WorldToViewportPoint(new Vector3(bounds.min.x,bounds.min.y,bounds.max.z))-Vector3.one*0.5f;
		if(lengh<Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f){lengh=Mathf.Max(Mathf.Abs(pos.x),Mathf.Abs(pos.y))/0.5f;}
		// Past the edge (lengh>1) the camera backs away; inside it moves closer. With lengh 0.8
		// and bounds_per 0.1 it moves 0.02 units forward along lv.
		transform.position-=lv*(lengh-1)*per;
	}
	public void ClearBounds()
	{
		// The default is a unit cube from (-0.5,0,-0.5) to (0.5,1,0.5). AddBounds only grows the
		// box, so framing always includes this cube.
		bounds=new Bounds(Vector3.up*0.5f,Vector3.one);
	}
	
	public void AddBounds(Bounds cbounds)
	{
		Vector3 dmax=cbounds.max;
		Vector3 dmin=cbounds.min;
		
		Vector3 max=bounds.max;
		Vector3 min=bounds.min;
		// Per-axis union of the current box and cbounds.
		if(dmin.x<min.x){min.x=dmin.x;}
		if(max.x<dmax.x){max.x=dmax.x;}
		if(dmin.y<min.y){min.y=dmin.y;}
		if(max.y<dmax.y){max.y=dmax.y;}
		if(dmin.z<min.z){min.z=dmin.z;}
		if(max.z<dmax.z){max.z=dmax.z;}
		bounds.SetMinMax(min,max);
	}
	
	void LateUpdate()
	{
		if(0<bounds_per){
			MoveBounds();
		}
		
		if(look_target){
			transform.LookAt(look_target);
			// Angles are read from Camera.main, and the roll is replaced by the target's z, which
			// target_z drives.
			Vector3 e=Camera.main.transform.eulerAngles;
			e.z=look_target.eulerAngles.z;
			Floor.Instance.camera_euler=e;
		}
	}
	
	IEnumerator target_z()
	{
		Vector3 old_pos=transform.position;
		Vector3 old_diff_pos=Vector3.zero;
		while(true){
			Vector3 now_pos=transform.position;
			// Camera velocity in world units per second; the first frame gives zero.
			Vector3 diff_pos=(now_pos-old_pos)/Time.deltaTime;
			old_pos=now_pos;
			Vector3 lpos=transform.InverseTransformDirection(diff_pos);
			Vector3 euler=NormalizeEuler(look_target.eulerAngles);
			// Eases the target's roll a deltaTime fraction of the way toward half the local
			// sideways speed in degrees; 10 units/s to the right aims at 5 degrees. Normalizing
			// first keeps the Lerp from spinning the long way through 360.
			euler.z=Mathf.Lerp(euler.z,lpos.x*0.5f,Time.deltaTime);
			look_target.eulerAngles=euler;
			yield return 0;
		}
	}
	
	public Transform CreateLookTarget(float distance)
	{
		// Assigning the property also starts target_z.
		if(!look_target){
			GameObject tmp=new GameObject();
			tmp.name="CameraFlyLookTarget";
			look_target=tmp.transform;
		}
		Transform parent=look_target.parent;
		
		// Parenting to the camera for a moment places the target distance units straight ahead
		// with the camera's rotation. Restoring the parent afterwards keeps that world pose.
		look_target.parent=transform;
		look_target.localPosition=Vector3.forward*distance;
		look_target.localEulerAngles=Vector3.zero;
		
		look_target.parent=parent;
		return look_target;
	}	
	
	Vector3 NormalizeEuler(Vector3 euler)
	{
		Vector3 old=euler;
		// Adding 720 makes angles down to -720 positive, because C# % keeps the sign. Results lie
		// in (-180,180]; 350 becomes -10.
		euler+=Vector3.one*720;
		euler.x%=360;
		euler.y%=360;
		euler.z%=360;
		if(180<euler.x){euler.x-=360;}
		if(180<euler.y){euler.y-=360;}
		if(180<euler.z){euler.z-=360;}
		return euler;
	}
}
