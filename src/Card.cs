/*
 * Renders a card as a two-faced quad textured from one atlas per card kind, and drives its zoom
 * overlay, shadow, fades and face-down physics. Make calls GetCacheMaterial first, which fills the
 * static material and atlas-rect caches that GetCacheRect and the mesh build then read, so that
 * order must hold. The atlas is a 16 by 8 grid whose cells follow suit enumeration order, with the
 * back image in the last cell. The front half of the UVs points at the card's own cell, and
 * forceback copies the back half over it so both faces show the back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Card : MonoBehaviour {
	public Transform vfront;
	public Transform vshadow;
	public CardState state=new CardState();
	public CardResult result{get{return state.result;}}
	/// <summary>
	/// Box collider depth; both modes use 0.3.
	/// </summary>
	public const float COL_THICKNESS=15.0f/50.0f;
	public const float COL_THICKNESS_FORCEBACK=15.0f/50.0f;
	
	CardShadow _shadow;
	public CardShadow shadow{
		get{
			// The shadow is instantiated on first access and bound to this card's transform.
			if(!_shadow){
				Transform tmp=(Transform)Instantiate(vshadow);
				_shadow=tmp.GetComponent<CardShadow>();
				_shadow.card=transform;
			}
			return _shadow;
		}
		set{
			_shadow=value;
		}
	}
	
	public const float HEIGHT_SCALE=5.0f;
	
	/// <summary>
	/// Width-to-height ratio per kind; with HEIGHT_SCALE 5 a card is 2.9 by 5 units.
	/// </summary>
	static Dictionary<CardState.Kind,float> wh_pers=null;
	
	bool _forceback;
	public bool forceback{
		get{return _forceback;}
		set{
			_forceback=value;
			// Leaves the mesh unchanged until Make has saved non_blank_uvs; the collider still
			// changes.
			BlankMesh(_forceback);
			Vector3 size=((BoxCollider)collider).size;
			if(_forceback){
				size.z=COL_THICKNESS_FORCEBACK;
			}else{
				size.z=COL_THICKNESS;
			}
			((BoxCollider)collider).size=size;
		}
	}
	
	bool maked=false;
	Dictionary<CardState.Kind,Mesh> kind_meshs=new Dictionary<CardState.Kind, Mesh>();
	Vector2[] non_blank_uvs;
	void Make()
	{
		if(maked) return;
		maked=true;
		
		renderer.sharedMaterial=GetCacheMaterial(state.kind);
		MeshHelper mh=MeshHelper.Attach(this);
		Mesh shared_mesh=null;
		if(!kind_meshs.TryGetValue(state.kind,out shared_mesh)){
			Rect back_rect=cache_rects[state.kind][cache_rects[state.kind].Length-1];
			// The mesh is duplicated twice. Copy 1 is turned 180 degrees about Y to form the back,
			// and its UVs are squeezed into the atlas's last cell, the back image.
			mh.MultiplyMesh(2,delegate(int idx,ref Vector3 rotate,ref Vector3 pos, ref Vector3 scale, ref Vector2[] uvs){
				scale=new Vector3(wh_pers[state.kind],1,1)*HEIGHT_SCALE;
				//表面の場合はすべての位置を直す必要はないのです。
				if(idx==1){
					rotate=Vector3.up*180;
					for(int i=0;i<uvs.Length;i++){
						uvs[i].x=uvs[i].x*back_rect.size.x+back_rect.position.x;
						uvs[i].y=uvs[i].y*back_rect.size.y+back_rect.position.y;
					}
				}
			});
			mh.mesh.name="Card";
			shared_mesh=mh.mesh;
			kind_meshs[state.kind]=shared_mesh;
		}
		mh.mesh=shared_mesh;
		Rect r=GetCacheRect(state.kind,state.suit,state.no);
		Vector2[] muvs=mh.mesh.uv;
		// Only the first half, copy 0's front face, is mapped into this card's cell; u=0.5 in a
		// cell at x 0.0625 with width 0.0625 becomes 0.09375.
		for(int i=0;i<muvs.Length;i++){
			if(i<muvs.Length/2){
				muvs[i].x=muvs[i].x*r.size.x+r.position.x;
				muvs[i].y=muvs[i].y*r.size.y+r.position.y;
			}
		}
		mh.mesh.uv=muvs;
		// Kept so BlankMesh can restore the face after forceback is cleared.
		non_blank_uvs=muvs;
		Vector3 col_size=new Vector3(wh_pers[state.kind],1,1)*HEIGHT_SCALE;
		col_size.z=COL_THICKNESS;
		
		((BoxCollider)collider).size=col_size;
		
		name="Card_"+state.kind+"_"+state.suit+"_"+state.no;
	}
	
	/// 強制的に裏向きにする時は表面のuvを裏面のuvにする
	void BlankMesh(bool blank)
	{
		if(non_blank_uvs==null) return;
		Vector2[] muvs=(Vector2[])non_blank_uvs.Clone();
		if(blank){
			// Copies the back face's UVs onto the front; with 8 UVs, entries 4-7 go to 0-3.
			for(int i=0;i<muvs.Length/2;i++){
				muvs[i]=non_blank_uvs[i+muvs.Length/2];
			}
		}
		MeshHelper.Attach(this).mesh.uv=muvs;
	}
	
	void Start () {
		
		Make();
		
		MeshAlpha.FadeIn(this,2);
		
		// Reading shadow here creates it if needed. A light is taken from CardSelector only when
		// none is set.
		if(!shadow.light){
			shadow.light=CardSelector.Instance.tlight;
		}
	}
	public void ForceShadowOff(float wait)
	{
		// Coroutine started by name, with the delay in seconds.
		StartCoroutine("force_shadow_wait",wait);
	}
	IEnumerator force_shadow_wait(float wait)
	{
		yield return new WaitForSeconds(wait);
		shadow.visible=false;
	}
	
	bool _zoom=false;
	public bool zoom{
		get{return _zoom;}
		set{
			bool old=_zoom;
			_zoom=value;
			if(old!=_zoom){
				if(_zoom){
					MakeFront();
				}else{
					// Unzooming only hides the overlay; it is kept for the next zoom.
					if(tfront){
						tfront.renderer.enabled=false;
					}
				}
			}
		}
	}
	
	public int frontLayer{
		get{
			if(tfront){
				return tfront.gameObject.layer;
			}else{
				// 0 when no overlay has been made.
				return 0;
			}
		}
		set{
			if(tfront){
				tfront.gameObject.layer=value;
			}
		}
	}
	
	Transform tfront=null;
	void MakeFront()
	{
		if(!tfront){
			// Created once per card as a child 0.01 units in front of the face, sized like the
			// card. It shows the separate full front image, not the atlas.
			tfront=(Transform)Instantiate(vfront);
			tfront.parent=transform;
			tfront.localPosition=Vector3.forward*-0.01f;
			tfront.localEulerAngles=Vector3.zero;
			tfront.localScale=new Vector3(wh_pers[state.kind],1,1)*HEIGHT_SCALE;
			Texture2D tex=GetFrontTexture(state.kind,state.suit,state.no);
			tfront.renderer.material.mainTexture=tex;
		}
		tfront.renderer.enabled=true;
	}
	
	void FixedUpdate()
	{
		if(forceback && rigidbody && !rigidbody.isKinematic){
			float max_angle=30;
			// fv is the card's local forward in world space. cap and caz are its tilt from
			// straight up seen in the YZ and XY planes, wrapped to -180..180.
			Vector3 fv=(rigidbody.rotation*Quaternion.Euler(90,0,0))*Vector3.up;
			float cap=Quaternion.FromToRotation(new Vector3(0,fv.y,fv.z),Vector3.up).eulerAngles.x;
			float caz=Quaternion.FromToRotation(new Vector3(fv.x,fv.y,0),Vector3.up).eulerAngles.z;
			if(180<cap){cap-=360;}
			if(180<caz){caz-=360;}
			Vector3 rr=Vector3.zero;
			// Only tilt past 30 degrees is undone; cap 45 gives a 15 degree correction. Spin is
			// cleared so the card does not swing back out.
			if(cap<-max_angle){rr+=Vector3.right*(-max_angle-cap);}
			if(max_angle<cap){rr+=Vector3.right*( max_angle-cap);}
			if(caz<-max_angle){rr+=Vector3.forward*(-max_angle-caz);}
			if(max_angle<caz){rr+=Vector3.forward*( max_angle-caz);}
			if(rr!=Vector3.zero){
				this.transform.Rotate(Vector3.right,-rr.x,Space.World);
				this.transform.Rotate(Vector3.forward,-rr.z,Space.World);
				rigidbody.angularVelocity=Vector3.zero;
			}
			
			float radius=ShuffleFinger.Instance.radius;
			Vector3 pos=transform.position;
			float y=pos.y;pos.y=0;
			// Outside ShuffleFinger's radius, the card is put back on the circle at its own
			// height. It is then pushed toward the world origin at a random fraction, under half,
			// of its position.
			if(radius*radius<pos.sqrMagnitude){
				pos=pos.normalized*radius;
				pos.y=y;
				rigidbody.MovePosition(pos);
				rigidbody.velocity=-rigidbody.position*Random.Range(0,0.5f);
			}
		}
	}
	
	public void DeleteOut(float time)
	{
		// Stops fades already running so the fade to 0 is not overridden; the object is destroyed
		// when that fade ends.
		MeshAlpha.StopInChildren(this);
		MeshAlpha.Fade(this,0,time);
		Destroy(this.gameObject,time);
	}
	static Dictionary<CardState.Kind,Material> cache_materials=new Dictionary<CardState.Kind, Material>();
	static Dictionary<CardState.Kind,Rect[]> cache_rects=new Dictionary<CardState.Kind, Rect[]>();
	
	static Rect GetCacheRect(CardState.Kind kind,CardState.Suit suits,int no)
	{
		Rect[] rs=cache_rects[kind];
		// The index is the card counts of the suits enumerated before the given suit, plus no.
		// With 5 cards in the first suit, no 3 of the second suit gives 8. A suit not found gives
		// the total, which is the back cell.
		int idx=0;
		foreach(CardState.Suit suit in CardState.GetSuitsEnumerator()){
			if(suits!=suit){
				idx+=CardState.GetSuitsNum(suit);
			}else{
				idx+=no;
				break;
			}
		}
		return rs[idx];
	}
	
	static Card()
	{
		wh_pers=new Dictionary<CardState.Kind,float>();
		wh_pers.Add(CardState.Kind.Waite,0.58f);
		wh_pers.Add(CardState.Kind.Marseille,0.58f);
		wh_pers.Add(CardState.Kind.Thoth,0.58f);
	}
	public Material GetCacheMaterial(CardState.Kind ckind)
	{
		Material tmat=null;
		if(cache_materials.TryGetValue(ckind,out tmat)){
			return tmat;
		}
		
		Texture2D tex=ResourceTexture.Load("CardSets",ckind.ToString());
		int cards=0;
		foreach(CardState.Suit suit in CardState.GetSuitsEnumerator()){
			cards+=CardState.GetSuitsNum(suit);
		}
		// One extra cell for the back image.
		cards++;
		Rect[] rs=new Rect[cards];
		
		int maxCols=16;
		int maxRows=8;
		int col=0;
		int row=0;
		for(int i=0;i<cards;i++){
			// Row 0 is the top of the texture. i=17 is col 1, row 1, giving rect (0.0625, 0.75,
			// 0.0625, 0.125). The grid holds 128 cells.
			rs[i]=new Rect(((float)col)/maxCols,1.0f-((float)row+1)/maxRows,1.0f/maxCols,1.0f/maxRows);
			col++;
			if(maxCols<=col){
				col=0;
				row++;
			}
		}
		// Copy of this card's material, cached per kind so later calls reuse it.
		tmat=new Material(this.renderer.material);
		tmat.mainTexture=tex;
		tmat.name="Card"+ckind;
		cache_materials.Add(ckind,tmat);
		cache_rects.Add(ckind,rs);
		return tmat;
	}
	public Material GetCacheMaterialOld(CardState.Kind ckind)
	{
		Material mat=null;
		if(cache_materials.TryGetValue(ckind,out mat)){
			return mat;
		}
		// Builds the atlas at runtime from single images instead. Fronts that fail to load are
		// skipped, and the blank and back images are added last, so the back is again the last
		// rect.
		List<Texture2D> texs=new List<Texture2D>();
		foreach(CardState.Suit suit in CardState.GetSuitsEnumerator()){
			for(int i=0,m=CardState.GetSuitsNum(suit);i<m;i++){
				Texture2D tex=GetFrontTexture(ckind,suit,i);
				if(tex!=null){
					texs.Add(tex);
				}
			}
		}
		texs.Add((Texture2D)Resources.Load("Cards/Blank"));
		Texture2D back=(Texture2D)Resources.Load("Cards/"+ckind+"_Back");
		texs.Add((Texture2D)Resources.Load("Cards/"+ckind+"_Back"));
		Texture2D tmain=new Texture2D(16,16);
		Rect[] rs=tmain.PackTextures(texs.ToArray(),0,2048);
		mat=new Material(this.renderer.material);
		mat.mainTexture=tmain;
		mat.name="Card"+ckind;
		cache_materials.Add(ckind,mat);
		cache_rects.Add(ckind,rs);
		return mat;
	}
	
	static Texture2D GetFrontTexture(CardState.Kind ckind,CardState.Suit csuit,int no)
	{
		// Resource name is kind, underscore, then suit with the number appended directly.
		string fname=ckind+"_"+csuit+no;
		return (Texture2D)Resources.Load("Cards/"+fname);
	}
}
