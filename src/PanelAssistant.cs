using UnityEngine;

/// <summary>
/// Keeps a panel in front of the main camera: every frame its BoxCollider is scaled to the width
/// of ScreenSize() and placed in it, so moving the collider's center moves the panel the other
/// way. Removing this component leaves the panel where it is.
/// </summary>
public class PanelAssistant : MonoBehaviour {

	public enum Vertical {
		CENTER,
		UP
	}

	/// <summary>
	/// CENTER puts the collider's center at the middle of ScreenSize(); UP puts its top edge at the
	/// top.
	/// </summary>
	public Vertical vertical = Vertical.CENTER;

	BoxCollider box { get { return (BoxCollider)collider; } }

	/// <summary>
	/// The part of the screen, in pixels, that the panel fills. Subclasses leave room for the ad,
	/// header and footer.
	/// </summary>
	public virtual Rect ScreenSize() {
		return new Rect(0, 0, Screen.width, Screen.height);
	}

	/// <summary>
	/// Width and height of the collider in the panel's own units. Setting it keeps the depth.
	/// </summary>
	public Vector2 colliderSize {
		get { return box.size; }
		set { box.size = new Vector3(value.x, value.y, box.size.z); }
	}

	/// <summary>
	/// Setting it keeps the depth.
	/// </summary>
	public Vector2 colliderCenter {
		get { return box.center; }
		set { box.center = new Vector3(value.x, value.y, box.center.z); }
	}

	void LateUpdate() {
		FitCamera();
	}

	/// <summary>
	/// Scales the panel evenly so the collider is as wide as ScreenSize() and moves it, at its
	/// present depth in front of the camera, to the place vertical asks for.
	/// </summary>
	public void FitCamera() {
		Camera cam = Camera.main;
		Rect rect = ScreenSize();
		float depth = Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward);
		Vector3 left = cam.ScreenToWorldPoint(new Vector3(rect.xMin, rect.center.y, depth));
		Vector3 right = cam.ScreenToWorldPoint(new Vector3(rect.xMax, rect.center.y, depth));

		float scale = (right - left).magnitude / colliderSize.x;
		if(transform.parent) {
			scale /= transform.parent.lossyScale.x;
		}
		transform.localScale = Vector3.one * scale;

		Vector3 lpoint = box.center;
		Vector2 spoint = rect.center;
		if(vertical == Vertical.UP) {
			lpoint += Vector3.up * box.size.y / 2f;
			spoint.y = rect.yMax;
		}
		Vector3 move = cam.ScreenToWorldPoint(new Vector3(spoint.x, spoint.y, depth)) - transform.TransformPoint(lpoint);
		// Only across the view, so the depth stays.
		move -= cam.transform.forward * Vector3.Dot(move, cam.transform.forward);
		transform.position += move;
	}

	/// <summary>
	/// ScreenSize() as bounds in the panel's own space, on the plane of the panel's origin.
	/// </summary>
	public Bounds ScreenToLocalBounds() {
		Camera cam = Camera.main;
		Rect rect = ScreenSize();
		float depth = Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward);
		Vector3 min = transform.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(rect.xMin, rect.yMin, depth)));
		Vector3 max = transform.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(rect.xMax, rect.yMax, depth)));
		Bounds bounds = new Bounds(min, Vector3.zero);
		bounds.Encapsulate(max);
		return bounds;
	}
}
