/*
 * Moves a camera each frame toward a goal point that either follows a target Transform plus an
 * offset or stays at a fixed world position. Setting one of these modes clears the other. Update
 * measures the view's height and width at the near clip plane and scales an offset so that radius
 * takes the same share of the screen width. It rotates that offset by euler, then eases both
 * position and rotation toward the goal. Subclasses can override GetScreenRect to work within part
 * of the screen.
 */
using UnityEngine;

public class CameraBorn : MonoBehaviour
{
	private Camera cmr;

	Transform _target = null;
	Vector3 _position = Vector3.zero;
	Vector3 _targetPosition = Vector3.zero;
	public Vector3 euler = Vector3.right * 16.0f;

	public enum Vertical
	{
		DOWN = -1,
		CENTER = 0,
		UP = 1,
	}
	public Vertical vertical = Vertical.DOWN;
	public float radius = 1.0f;

	public Vector3 position {
		get {
			// While a target is set, the goal tracks it each frame, shifted by targetPosition.
			if (_target) {
				return _target.position + _targetPosition;
			} else {
				return _position;
			}
		}

		set {
			_target = null;
			_targetPosition = Vector3.zero;
			_position = value;
		}
	}

	public Transform target {
		get {
			return _target;
		}

		set {
			_target = value;
			_targetPosition = Vector3.zero;
			_position = Vector3.zero;
		}
	}

	public Vector3 targetPosition {
		get { return _targetPosition; }
		set { _targetPosition = value; }
	}

	protected void Start()
	{
		// Update reads this cached Camera, so the GameObject needs a Camera component.
		cmr = GetComponent<Camera>();
	}
	
	protected virtual void Update()
	{
		Rect rect = GetScreenRect();
		float yScreen = 0.0f;
		float vertScale = 0.0f;

		// CENTER leaves yScreen and vertScale at 0, so no half-height shift is added to the
		// offset.
		switch (vertical) {
		case Vertical.UP:
			yScreen = rect.yMin;
			vertScale = 1.0f;
			break;
		case Vertical.DOWN:
			yScreen = rect.yMax;
			vertScale = -1.0f;
			break;
		}
		Vector3 verticaBottom = cmr.ScreenToWorldPoint(
			new Vector3(rect.center.x, rect.yMin, cmr.nearClipPlane));
		Vector3 vertivalTop = cmr.ScreenToWorldPoint(
			new Vector3(rect.center.x, rect.yMax, cmr.nearClipPlane));
		Vector3 horizonLeft = cmr.ScreenToWorldPoint(
			new Vector3(rect.xMin, yScreen, cmr.nearClipPlane));
		Vector3 horizonRight = cmr.ScreenToWorldPoint(
			new Vector3(rect.xMax, yScreen, cmr.nearClipPlane));

		// for Logic
		float sizeVertical = (vertivalTop - verticaBottom).magnitude;
		// The offset below is scaled by radius divided by this width, so a width of 10 with radius
		// 1 scales it by 0.1.
		float sizeHorizonal = (horizonLeft - horizonRight).magnitude;

		// 半径radiusが画面に占める比率
		float radRate = radius / sizeHorizonal;

		// radiusの大きさで原点位置を求めるベクトルを作っておく
		Vector3 vec = new Vector3(
			sizeHorizonal * (rect.center.x / Screen.width - 0.5f), 
			-sizeVertical * (rect.center.y / Screen.height - 0.5f) + sizeVertical * vertScale * 0.5f, 
			cmr.nearClipPlane) * radRate;

		// 移動量ベクトルを求める
		Vector3 baseVector = Quaternion.Euler(euler) * vec;
		
		// カメラをいい感じに移動
		float lerpSpeed = 4.0f;
		// Each frame closes deltaTime times 4 of the remaining gap, and Lerp clamps that factor to
		// 1, so a frame longer than 0.25 s snaps straight to the goal.
		transform.position = Vector3.Lerp(transform.position,
		                                  position - baseVector, VTime.deltaTime * lerpSpeed);
	
		Quaternion rot = Quaternion.Lerp(Quaternion.Euler(transform.eulerAngles),
		                                 Quaternion.Euler(euler), VTime.deltaTime * lerpSpeed);
		// Rotation eases toward euler at the same rate as position.
		transform.eulerAngles = rot.eulerAngles;
	}

	protected virtual Rect GetScreenRect()
	{
		return new Rect(0, 0, Screen.width, Screen.height);
	}
}
