/*
 * Renders a mirrored view into a cubemap render texture that feeds the floor's high-spec material.
 * A disabled camera is moved each LateUpdate to the main camera's position reflected across y = 0.
 * It renders only the cube faces the view direction points toward, and it does so only while the
 * floor is visible and highSpec is on. highSpec swaps between the material captured in InitFloor
 * and lowspec_material. cullingMask, edited through ShowLayer and HideLayer, chooses the layers
 * the reflection camera draws.
 */
using UnityEngine;

public class Floor : MonoBehaviour {

	private static Floor me = null;
	public static Floor Instance {
		get { return me; }
	}
	void Awake() { me = this; }


	Camera cam;
	public RenderTexture render_texture { get; private set; }

	public Material lowspec_material;
	Material highspec_material;

	public LayerMask cullingMask = -1;
	private bool _high_spec = true;
	public Vector3 camera_euler = Vector3.zero;

	bool visible_flag = true;

	public bool highSpec { 
		get { return _high_spec; } 
		set {
			bool old_value = _high_spec;
			_high_spec = value; 
			if(old_value != _high_spec) {
				if(_high_spec) {
					renderer.material = highspec_material;
				} else {
					renderer.material = lowspec_material;
				}
			}
		}
	}

	void Start() {
		InitFloor();
	}

	public void ShowLayer(string layer_name) {
		int idx = LayerMask.NameToLayer(layer_name);
		// The & 0x1f keeps the shift within 0 to 31. NameToLayer returns -1 for an unknown name,
		// which this maps to bit 31.
		cullingMask |= 1 << (idx & 0x1f);
	}
	public void HideLayer(string layer_name) {
		int idx = LayerMask.NameToLayer(layer_name);
		cullingMask &= ~(1 << (idx & 0x1f));
	}

	public const float FLOOR_SIZE = 100.0f;

	void InitFloor() {
		render_texture = new RenderTexture(512,512,16);
		render_texture.isCubemap = true;
		var go = new GameObject("FloorCamera");
		go.transform.parent = transform;
		go.transform.localScale = Vector3.one;
		cam = go.AddComponent<Camera>();
		cam.enabled = false;

		// Captures the renderer's starting material as the high-spec one, before highSpec can swap
		// it, and binds the cubemap to its _Cube slot.
		highspec_material = renderer.material;
		highspec_material.SetTexture("_Cube", render_texture );
	}



	void LateUpdate() {
		// Skips the cubemap render while the floor is off screen or in low-spec mode.
		if(!visible_flag || !highSpec) return ;

		cam.cullingMask = cullingMask;
		var main_cam = Camera.main;
		var cam_pos = main_cam.transform.position;
		var floor_pos = cam_pos;
		floor_pos.y = -cam_pos.y;
		cam.transform.position = floor_pos;

		int idx = Time.frameCount % 6;
		int idxmask = 1 << idx;

		idxmask = 0;

		var vec = Vector3.zero;
		if(camera_euler == Vector3.zero) {
			vec = Camera.main.transform.rotation * Vector3.forward;
		} else {
			vec = Quaternion.Euler(camera_euler) * Vector3.forward;
		}
		// Each axis whose component passes ±0.3 adds one face bit. The y bits are inverted because
		// the camera sits mirrored below the floor: looking straight down, (0,-1,0), sets only
		// 0x04, and a diagonal (0.7,0,0.7) sets 0x01 and 0x10.
		var border = 0.3f;
		if( vec.x < -border ) idxmask |= 0x02;
		if( border < vec.x ) idxmask |= 0x01;
		if( vec.y < -border ) idxmask |= 0x04;
		if( border < vec.y ) idxmask |= 0x08;
		if( vec.z < -border ) idxmask |= 0x20;
		if( border < vec.z ) idxmask |= 0x10;

		UpdateCubemap(idxmask);
		// A camera_euler override lasts for one frame only and must be set again before each
		// LateUpdate.
		camera_euler = Vector3.zero;
	}

	void UpdateCubemap(int face_mask) {
		cam.RenderToCubemap(render_texture, face_mask);
	}


	void OnBecameVisible() {
		visible_flag = true;
	}
	void OnBecameInvisible() {
		visible_flag = false;
	}

	void OnDestroy() {
		if(render_texture) render_texture.Release();
	}


}
