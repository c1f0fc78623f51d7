// Stand-in for the Unity engine (UnityEngine): the player's frame loop. Awake on creation, Start
// before the first Update, Update, coroutines, LateUpdate, FixedUpdate, delayed Destroy,
// OnDestroy, OnApplicationPause and level loading. The host drives it with Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Player
	{
		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> destroy_queue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static string pending_level;
		internal static bool asset_mode;
		static int defer_depth;
		static readonly List<Component> deferred = new List<Component>();

		class InvokeEntry { public MonoBehaviour owner; public string method; public float at, repeat; }
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

		/// The scene's frame step in seconds (Time.deltaTime).
		public static float frameStep = 1f / 30f;
		public static string loadedLevelName { get; private set; } = "";
		/// Called after each frame, e.g. by the host to read what is shown.
		public static event Action afterFrame;

		/// Objects made inside build are awoken together at its end, after their fields are set, as a
		/// loaded scene is.
		public static void Build(Action build) {
			BeginDefer();
			try { build(); } finally { EndDefer(); }
		}
		/// Objects made inside make are assets (prefabs): never in the scene, never awoken.
		public static GameObject Prefab(Func<GameObject> make) {
			bool was = asset_mode;
			asset_mode = true;
			try { return make(); } finally { asset_mode = was; }
		}
		public static void RegisterLevel(string name, Action build) { levels[name] = build; }
		public static void LoadLevelNow(string name) {
			pending_level = null;
			foreach (var go in scene.ToArray())
				if (go.transform.parent == null && !go.transform.root.gameObject.keep_on_load) DestroyNow(go);
			loadedLevelName = name;
			Action build;
			if (!levels.TryGetValue(name, out build)) { Debug.LogError("Level '" + name + "' couldn't be loaded"); return; }
			Build(build);
		}
		internal static void LoadLevel(string name) { pending_level = name; }

		public static void Frame() {
			Time.Advance(frameStep);
			Input.BeginFrame();
			RunStarts();
			// FixedUpdate runs exactly once per Frame, before Physics.Step with frameStep. Unity
			// runs it zero or more times per frame on its own fixed timestep.
			foreach (var b in Live()) if (started.Contains(b)) Call(b, "FixedUpdate");
			Physics.Step(frameStep);
			foreach (var b in Live()) if (started.Contains(b)) Call(b, "Update");
			RunInvokes();
			StepCoroutines(false);
			foreach (var b in Live()) if (started.Contains(b)) Call(b, "LateUpdate");
			StepCoroutines(true);
			foreach (var pair in destroy_queue.ToArray())
				if (pair.Value <= Time.time) { destroy_queue.Remove(pair); DestroyNow(pair.Key); }
			if (pending_level != null) LoadLevelNow(pending_level);
			afterFrame?.Invoke();
		}

		public static void Pause(bool pause) {
			foreach (var b in behaviours.ToArray())
				if (!b.destroyed && awoken.Contains(b)) Call(b, "OnApplicationPause", pause);
		}

		public static IEnumerable<GameObject> SceneObjects() { return scene.Where(g => !g.destroyed).ToArray(); }

		static IEnumerable<MonoBehaviour> Live() {
			return behaviours.Where(b => !b.destroyed && b.enabled && awoken.Contains(b) && b.gameObject.activeInHierarchy).ToArray();
		}

		static void RunStarts() {
			foreach (var b in Live())
				if (started.Add(b)) {
					var r = Call(b, "Start");
					if (r is IEnumerator e) StartCoroutine(b, e, null);
				}
		}

		internal static void Register(GameObject go) { if (!go.is_asset) scene.Add(go); }

		internal static void BeginDefer() { defer_depth++; }
		internal static void EndDefer() {
			if (--defer_depth > 0) return;
			var list = deferred.ToArray();
			deferred.Clear();
			foreach (var c in list) Wake(c);
		}

		internal static void Added(Component c) {
			if (c.gameObject.is_asset || !(c is MonoBehaviour)) return;
			behaviours.Add((MonoBehaviour)c);
			if (defer_depth > 0) deferred.Add(c); else Wake(c);
		}

		static void Wake(Component c) {
			var b = c as MonoBehaviour;
			if (b == null || b.destroyed || !b.gameObject.activeInHierarchy || awoken.Contains(b)) return;
			awoken.Add(b);
			Call(b, "Awake");
			if (b.enabled && !b.destroyed) Call(b, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool now) {
			if (go.is_asset) return;
			foreach (var t in go.GetComponentsInChildren<Transform>(true)) {
				foreach (var c in t.gameObject.components.OfType<MonoBehaviour>().ToArray()) {
					if (now) {
						if (!awoken.Contains(c)) { if (defer_depth > 0) deferred.Add(c); else Wake(c); }
						else if (c.enabled) Call(c, "OnEnable");
					} else if (awoken.Contains(c)) {
						coroutines.RemoveAll(co => co.owner == c);
						if (c.enabled) Call(c, "OnDisable");
					}
				}
			}
		}
		internal static void EnabledChanged(Behaviour b, bool now) {
			var m = b as MonoBehaviour;
			if (m == null || !awoken.Contains(m) || !b.gameObject.activeInHierarchy) return;
			Call(m, now ? "OnEnable" : "OnDisable");
		}

		internal static void QueueDestroy(Object o, float at) { destroy_queue.Add(new KeyValuePair<Object, float>(o, at)); }

		internal static void DestroyNow(Object o) {
			if (o.destroyed) return;
			if (o is GameObject go) {
				foreach (Transform ch in go.transform) DestroyNow(ch.gameObject);
				foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				go.transform.destroyed = true;
				scene.Remove(go);
			} else if (o is Transform t) {
				DestroyNow(t.gameObject);
			} else if (o is Component c) {
				if (c is MonoBehaviour b) {
					if (awoken.Contains(b)) {
						if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
						Call(b, "OnDestroy");
					}
					coroutines.RemoveAll(co => co.owner == b);
					invokes.RemoveAll(i => i.owner == b);
					behaviours.Remove(b);
					awoken.Remove(b);
					started.Remove(b);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		// ---- reflection calls ----
		static readonly Dictionary<string, MethodInfo> method_cache = new Dictionary<string, MethodInfo>();
		internal static MethodInfo FindMethod(Type t, string name) {
			string key = t.FullName + ":" + name;
			MethodInfo m;
			if (method_cache.TryGetValue(key, out m)) return m;
			for (var tt = t; tt != null && m == null; tt = tt.BaseType)
				m = tt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
			method_cache[key] = m;
			return m;
		}
		static object Call(MonoBehaviour b, string name, object arg = null) {
			var m = FindMethod(b.GetType(), name);
			if (m == null) return null;
			return Invoke(m, b, m.GetParameters().Length == 0 ? new object[0] : new[] { arg });
		}
		internal static void CallMessage(Component c, string name, object arg) {
			var m = FindMethod(c.GetType(), name);
			if (m != null) {
				var r = Invoke(m, c, m.GetParameters().Length == 0 ? new object[0] : new[] { arg });
				if (r is IEnumerator e) StartCoroutine((MonoBehaviour)c, e, null);
			}
		}
		internal static object Invoke(MethodInfo m, object target, object[] args) {
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name) {
			var co = new Coroutine { owner = owner, method_name = name };
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}
		internal static void StopCoroutines(MonoBehaviour owner, string name) {
			foreach (var co in coroutines.ToArray())
				if (co.owner == owner && (name == null || co.method_name == name)) { co.done = true; coroutines.Remove(co); }
		}
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) {
			foreach (var co in coroutines.ToArray())
				if (co.owner == owner && co.stack.Contains(routine)) { co.done = true; coroutines.Remove(co); }
		}

		static void Advance(Coroutine co) {
			while (!co.done) {
				if (co.stack.Count == 0) { co.done = true; break; }
				var e = co.stack.Peek();
				bool more;
				try {
					more = e.MoveNext();
				} catch (Exception ex) {
					Debug.LogException(ex);
					co.done = true;
					break;
				}
				if (co.done) break;
				if (!more) { co.stack.Pop(); continue; }
				var y = e.Current;
				if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
				co.frame = Time.frameCount;
				if (y is WaitForSeconds w) co.waiting = Time.time + w.seconds;
				else co.waiting = y;
				return;
			}
			coroutines.Remove(co);
		}

		static void StepCoroutines(bool end_of_frame) {
			foreach (var co in coroutines.ToArray()) {
				if (co.done) { coroutines.Remove(co); continue; }
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) continue;
				var w = co.waiting;
				if ((w is WaitForEndOfFrame) != end_of_frame) continue;
				if (!end_of_frame && co.frame == Time.frameCount) continue;
				// WaitForFixedUpdate falls through to the final true, so it resumes in the next
				// frame's pass after Update. Unity resumes it right after FixedUpdate.
				bool ready = w == null || w is WaitForEndOfFrame || (w is float f ? Time.time >= f - 1e-4f :
					w is Coroutine c ? c.done : w is WWW www ? www.isDone : true);
				if (ready) Advance(co);
			}
		}

		// ---- invokes ----
		internal static void AddInvoke(MonoBehaviour b, string name, float t, float repeat) {
			invokes.Add(new InvokeEntry { owner = b, method = name, at = Time.time + t, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour b, string name) {
			invokes.RemoveAll(i => i.owner == b && (name == null || i.method == name));
		}
		internal static bool IsInvoking(MonoBehaviour b, string name) { return invokes.Any(i => i.owner == b && i.method == name); }
		static void RunInvokes() {
			foreach (var i in invokes.ToArray()) {
				if (i.at > Time.time + 1e-4f || !invokes.Contains(i)) continue;
				if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
				// Call returns null when no method of that name exists, so a misspelled Invoke is
				// skipped silently; Unity logs an error that the method couldn't be called.
				if (!i.owner.destroyed) Call(i.owner, i.method);
			}
		}
	}
}
