using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Touch target on an object with a collider. One touch (mouse button 0) is followed at a time:
/// on press the ray from the main camera picks every TouchSide it hits, highest sortingOrder
/// first and nearest first within an order. Each event goes down that list to the targets with a
/// handler for it, until a handler returns true. A press and release without moving further than
/// TAP_RANGE is a touch; past it the touch is a drag that sends move every frame it moves, and a
/// drag released while still fast is a flick.
/// </summary>
public class TouchSide : MonoBehaviour {

	public delegate bool EventFunc(TouchSide.Event evt);

	public class Event {
		/// <summary>
		/// Movement of the touch in world space since the last event, at the depth of FirstHit.
		/// </summary>
		public Vector3 frameVector;
		/// <summary>
		/// The nearest hit on this target's collider when the touch began.
		/// </summary>
		public RaycastHit FirstHit;
	}

	/// <summary>
	/// Movement, as a part of the screen height, that turns a touch into a drag.
	/// </summary>
	const float TAP_RANGE = 0.02f;
	/// <summary>
	/// Speed, in screen heights per second, that a release needs to be a flick.
	/// </summary>
	const float FLICK_SPEED = 1f;
	/// <summary>
	/// A drag that stood still longer than this before the release is no flick.
	/// </summary>
	const float FLICK_WAIT = 0.1f;

	public int sortingOrder = 0;

	EventFunc on_touch, on_down, on_up, on_move, on_flick;

	class Target {
		public TouchSide side;
		public RaycastHit hit;
	}

	static int last_frame = -1;
	static bool pressed = false;
	static bool dragging = false;
	static List<Target> targets = new List<Target>();
	static Vector3 down_pos, last_pos, flick_from, flick_to;
	static float still_time;

	public static TouchSide Attach(Component component) {
		TouchSide ts = component.GetComponent<TouchSide>();
		if(!ts) {
			ts = component.gameObject.AddComponent<TouchSide>();
		}
		return ts;
	}

	public void OnTouch(EventFunc func) { on_touch = func; }
	public void OnDown(EventFunc func) { on_down = func; }
	public void OnUp(EventFunc func) { on_up = func; }
	public void OnMove(EventFunc func) { on_move = func; }
	public void OnFlick(EventFunc func) { on_flick = func; }

	void Update() {
		// The first TouchSide to update in a frame reads the input for all of them.
		if(last_frame == Time.frameCount) return;
		last_frame = Time.frameCount;

		bool now_pressed = Input.GetMouseButton(0);
		Vector3 pos = Input.mousePosition;
		if(now_pressed && !pressed) {
			pressed = true;
			dragging = false;
			down_pos = last_pos = pos;
			still_time = FLICK_WAIT;
			targets = Pick(pos);
			Send(side => side.on_down, pos, pos);
		} else if(now_pressed) {
			if(!dragging && Screen.height * TAP_RANGE < (pos - down_pos).magnitude) {
				dragging = true;
			}
			still_time += Time.deltaTime;
			// The first move carries all the movement since the press.
			if(dragging && pos != last_pos) {
				flick_from = last_pos;
				flick_to = pos;
				still_time = 0f;
				Send(side => side.on_move, last_pos, pos);
				last_pos = pos;
			}
		} else if(pressed) {
			pressed = false;
			Send(side => side.on_up, last_pos, pos);
			if(!dragging) {
				Send(side => side.on_touch, pos, pos);
			} else if(still_time < FLICK_WAIT && 0 < Time.deltaTime
				&& Screen.height * FLICK_SPEED < (flick_to - flick_from).magnitude / Time.deltaTime) {
				// The flick carries the last frame's movement.
				Send(side => side.on_flick, flick_from, flick_to);
			}
			targets = new List<Target>();
		}
	}

	static List<Target> Pick(Vector3 pos) {
		RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pos));
		var list = new List<Target>();
		foreach(RaycastHit hit in hits.OrderBy(h => h.distance)) {
			TouchSide side = hit.collider.GetComponent<TouchSide>();
			if(side && !list.Exists(t => t.side == side)) {
				list.Add(new Target { side = side, hit = hit });
			}
		}
		// OrderByDescending keeps the distance order within one sortingOrder.
		return list.OrderByDescending(t => t.side.sortingOrder).ToList();
	}

	static void Send(System.Func<TouchSide, EventFunc> handler, Vector3 from, Vector3 to) {
		foreach(Target target in targets) {
			// A target destroyed during the touch gets nothing more.
			if(!target.side) continue;
			EventFunc func = handler(target.side);
			if(func == null) continue;
			Event evt = new Event();
			evt.FirstHit = target.hit;
			evt.frameVector = WorldAt(to, target.hit) - WorldAt(from, target.hit);
			if(func(evt)) break;
		}
	}

	/// <summary>
	/// The world point under a screen point at the camera depth of the hit.
	/// </summary>
	static Vector3 WorldAt(Vector3 pos, RaycastHit hit) {
		Transform cam = Camera.main.transform;
		pos.z = Vector3.Dot(hit.point - cam.position, cam.forward);
		return Camera.main.ScreenToWorldPoint(pos);
	}
}
