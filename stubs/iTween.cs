// Stand-in for iTween, the outside tweening library (a MonoBehaviour component in Unity).
// Written from the calls in src/: MoveTo, MoveBy, RotateTo, ScaleTo, Stop, Hash,
// GetEasingFunction and the hash keys "position", "x", "y", "z", "path", "rotation", "scale",
// "time", "delay", "islocal" and "easetype". Each tween is an iTween component added to the
// target; it waits "delay" seconds, then eases from the pose it finds to the goal over "time"
// seconds of Time.deltaTime, and removes itself when done.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {

	public enum EaseType {
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInQuart,
		easeOutQuart,
		easeInOutQuart,
		easeOutSine,
		easeInOutSine,
		easeInCirc,
		easeOutCirc,
		easeInOutCirc,
		easeOutBack,
		linear,
	}

	public delegate float EasingFunction(float start, float end, float value);

	enum Kind { MoveTo, MoveBy, RotateTo, ScaleTo }

	/// <summary>
	/// Creation order. A starting MoveTo, RotateTo or ScaleTo stops the older ones of its kind on
	/// the same object, so the latest call wins; MoveBy tweens add up instead.
	/// </summary>
	static int last_seq = 0;

	Kind kind;
	Hashtable args;
	int seq;
	float time;
	float delay;
	bool islocal;
	EasingFunction ease;

	float elapsed = 0f;
	bool running = false;
	bool stopped = false;

	Vector3 from;
	Vector3 to;
	Vector3[] path;
	Vector3 moved = Vector3.zero;

	public static Hashtable Hash(params object[] args) {
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) {
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.MoveTo);
	}

	public static void MoveBy(GameObject target, Hashtable args) {
		Launch(target, args, Kind.MoveBy);
	}

	public static void RotateTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.RotateTo);
	}

	public static void ScaleTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.ScaleTo);
	}

	/// <summary>
	/// Stops every tween on the target (not its children), waiting or running, where it is.
	/// </summary>
	public static void Stop(GameObject target) {
		foreach (iTween tween in target.transform.GetComponents<iTween>()) {
			tween.Halt();
		}
	}

	static void Launch(GameObject target, Hashtable args, Kind kind) {
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		tween.seq = ++last_seq;
		tween.time = Convert.ToSingle(args["time"]);
		tween.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tween.islocal = args.Contains("islocal") && (bool)args["islocal"];
		tween.ease = GetEasingFunction((EaseType)args["easetype"]);
	}

	void Halt() {
		if (stopped) return;
		stopped = true;
		Destroy(this);
	}

	void Update() {
		if (stopped) return;
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		if (!running) {
			Begin();
		}
		float percent = time <= 0f ? 1f : (elapsed - delay) / time;
		if (1f <= percent) {
			Apply(1f);
			Halt();
		} else {
			Apply(percent);
		}
	}

	/// <summary>
	/// Reads the starting pose and works out the goal; axes not named in the hash keep their start
	/// value.
	/// </summary>
	void Begin() {
		running = true;
		if (kind != Kind.MoveBy) {
			foreach (iTween other in GetComponents<iTween>()) {
				if (other != this && !other.stopped && other.kind == kind && other.seq < seq) {
					other.Halt();
				}
			}
		}
		switch (kind) {
		case Kind.MoveTo:
			from = islocal ? transform.localPosition : transform.position;
			if (args.Contains("path")) {
				path = (Vector3[])args["path"];
				to = path[path.Length - 1];
			} else {
				to = Goal(from, "position");
			}
			break;
		case Kind.MoveBy:
			from = Vector3.zero;
			to = Goal(Vector3.zero, null);
			break;
		case Kind.RotateTo:
			from = islocal ? transform.localEulerAngles : transform.eulerAngles;
			to = Goal(from, "rotation");
			break;
		case Kind.ScaleTo:
			from = transform.localScale;
			to = Goal(from, "scale");
			break;
		}
	}

	Vector3 Goal(Vector3 start, string key) {
		Vector3 goal = key != null && args.Contains(key) ? (Vector3)args[key] : start;
		if (args.Contains("x")) goal.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y")) goal.y = Convert.ToSingle(args["y"]);
		if (args.Contains("z")) goal.z = Convert.ToSingle(args["z"]);
		return goal;
	}

	Vector3 Eased(Vector3 a, Vector3 b, float percent) {
		return new Vector3(ease(a.x, b.x, percent), ease(a.y, b.y, percent), ease(a.z, b.z, percent));
	}

	void Apply(float percent) {
		switch (kind) {
		case Kind.MoveTo:
			Vector3 pos = percent < 1f ? (path != null ? OnPath(ease(0f, 1f, percent)) : Eased(from, to, percent)) : to;
			if (islocal) transform.localPosition = pos;
			else transform.position = pos;
			break;
		case Kind.MoveBy:
			// Applied as a step from the last frame, so other tweens moving the object still count.
			Vector3 now = percent < 1f ? Eased(from, to, percent) : to;
			Vector3 step = now - moved;
			moved = now;
			if (islocal) transform.localPosition += step;
			else transform.position += step;
			break;
		case Kind.RotateTo:
			Vector3 euler = percent < 1f ? Eased(from, to, percent) : to;
			if (islocal) transform.localEulerAngles = euler;
			else transform.eulerAngles = euler;
			break;
		case Kind.ScaleTo:
			transform.localScale = percent < 1f ? Eased(from, to, percent) : to;
			break;
		}
	}

	/// <summary>
	/// A point on the path's straight segments, each segment taking an equal share of the tween.
	/// </summary>
	Vector3 OnPath(float along) {
		int segments = path.Length - 1;
		if (segments < 1) return path[0];
		float f = along * segments;
		int i = (int)Math.Floor(f);
		if (i < 0) i = 0;
		if (segments - 1 < i) i = segments - 1;
		float t = f - i;
		Vector3 a = path[i];
		Vector3 b = path[i + 1];
		return a + (b - a) * t;
	}

	public static EasingFunction GetEasingFunction(EaseType easeType) {
		switch (easeType) {
		case EaseType.easeInQuad: return easeInQuad;
		case EaseType.easeOutQuad: return easeOutQuad;
		case EaseType.easeInOutQuad: return easeInOutQuad;
		case EaseType.easeInQuart: return easeInQuart;
		case EaseType.easeOutQuart: return easeOutQuart;
		case EaseType.easeInOutQuart: return easeInOutQuart;
		case EaseType.easeOutSine: return easeOutSine;
		case EaseType.easeInOutSine: return easeInOutSine;
		case EaseType.easeInCirc: return easeInCirc;
		case EaseType.easeOutCirc: return easeOutCirc;
		case EaseType.easeInOutCirc: return easeInOutCirc;
		case EaseType.easeOutBack: return easeOutBack;
		default: return linear;
		}
	}

	// The easing curves (Robert Penner's equations): value runs 0..1 and the result runs
	// start..end.

	static float linear(float start, float end, float value) {
		return start + (end - start) * value;
	}

	static float easeInQuad(float start, float end, float value) {
		return (end - start) * value * value + start;
	}

	static float easeOutQuad(float start, float end, float value) {
		return -(end - start) * value * (value - 2f) + start;
	}

	static float easeInOutQuad(float start, float end, float value) {
		float c = end - start;
		value *= 2f;
		if (value < 1f) return c / 2f * value * value + start;
		value -= 1f;
		return -c / 2f * (value * (value - 2f) - 1f) + start;
	}

	static float easeInQuart(float start, float end, float value) {
		return (end - start) * value * value * value * value + start;
	}

	static float easeOutQuart(float start, float end, float value) {
		value -= 1f;
		return -(end - start) * (value * value * value * value - 1f) + start;
	}

	static float easeInOutQuart(float start, float end, float value) {
		float c = end - start;
		value *= 2f;
		if (value < 1f) return c / 2f * value * value * value * value + start;
		value -= 2f;
		return -c / 2f * (value * value * value * value - 2f) + start;
	}

	static float easeOutSine(float start, float end, float value) {
		return (end - start) * (float)Math.Sin(value * Math.PI / 2.0) + start;
	}

	static float easeInOutSine(float start, float end, float value) {
		return -(end - start) / 2f * ((float)Math.Cos(Math.PI * value) - 1f) + start;
	}

	static float easeInCirc(float start, float end, float value) {
		return -(end - start) * ((float)Math.Sqrt(1f - value * value) - 1f) + start;
	}

	static float easeOutCirc(float start, float end, float value) {
		value -= 1f;
		return (end - start) * (float)Math.Sqrt(1f - value * value) + start;
	}

	static float easeInOutCirc(float start, float end, float value) {
		float c = end - start;
		value *= 2f;
		if (value < 1f) return -c / 2f * ((float)Math.Sqrt(1f - value * value) - 1f) + start;
		value -= 2f;
		return c / 2f * ((float)Math.Sqrt(1f - value * value) + 1f) + start;
	}

	static float easeOutBack(float start, float end, float value) {
		const float s = 1.70158f;
		value -= 1f;
		return (end - start) * (value * value * ((s + 1f) * value + s) + 1f) + start;
	}
}
