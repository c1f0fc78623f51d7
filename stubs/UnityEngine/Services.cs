// Stand-in for the Unity engine (UnityEngine): Time, Input (fed by the host), Screen, Application,
// PlayerPrefs (a file under the data folder), Debug (standard error), Resources (files under
// src/Resources), WWW/WWWForm (real HTTP POST on a worker thread) and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; } = 1f / 30f;
		public static float unscaledDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get { return deltaTime; } set { } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time; } }
		internal static void Advance(float step) {
			deltaTime = step * timeScale;
			time += deltaTime;
			realtimeSinceStartup += step;
			frameCount++;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}
	public enum KeyCode { None = 0, Escape = 27, Return = 13, Space = 32, Menu = 319 }

	/// The device's input. The host sets the pointer and keys before a frame.
	public static class Input
	{
		static bool down, was_down, pressed_now;
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keys_now = new HashSet<KeyCode>();
		static Vector3 last_position;
		public static Vector3 mousePosition { get; private set; }
		public static bool multiTouchEnabled { get; set; }

		/// Host: the pointer for the coming frame.
		public static void SetPointer(float x, float y, bool pressed) {
			mousePosition = new Vector3(x, y, 0);
			down = pressed;
		}
		/// Host: a key pressed in the coming frame.
		public static void PressKey(KeyCode key) { keys.Add(key); }

		internal static void BeginFrame() {
			was_down = pressed_now;
			pressed_now = down;
			keys_now.Clear();
			foreach (var k in keys) keys_now.Add(k);
			keys.Clear();
			deltaPosition = mousePosition - last_position;
			last_position = mousePosition;
		}
		static Vector3 deltaPosition;
		public static bool GetMouseButton(int b) { return b == 0 && pressed_now; }
		public static bool GetMouseButtonDown(int b) { return b == 0 && pressed_now && !was_down; }
		public static bool GetMouseButtonUp(int b) { return b == 0 && !pressed_now && was_down; }
		public static bool GetKeyDown(KeyCode k) { return keys_now.Contains(k); }
		public static bool GetKey(KeyCode k) { return keys_now.Contains(k); }
		public static bool anyKeyDown { get { return keys_now.Count > 0 || GetMouseButtonDown(0); } }
		public static int touchCount { get { return touches.Length; } }
		/// The pointer as one touch while it is down or just released.
		public static Touch[] touches {
			get {
				if (!pressed_now && !was_down) return new Touch[0];
				var phase = pressed_now && !was_down ? TouchPhase.Began : !pressed_now ? TouchPhase.Ended :
					deltaPosition.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary;
				return new[] { new Touch { fingerId = 0, position = mousePosition, deltaPosition = deltaPosition, phase = phase, tapCount = 1 } };
			}
		}
		public static Touch GetTouch(int i) { return touches[i]; }
	}

	public static class Screen
	{
		public static int width = 640;
		public static int height = 960;
		public static float dpi = 326f;
		public static bool fullScreen;
		public static int sleepTimeout;
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown }

	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }
		public static string loadedLevelName { get { return Player.loadedLevelName; } }
		public static string persistentDataPath {
			get {
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tarot-app");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }
		public static void LoadLevel(string name) { Player.LoadLevel(name); }
		public static void OpenURL(string url) { Console.WriteLine("open-url: " + url); }
		public static void Quit() { Console.WriteLine("quit"); }
	}

	/// Kept in a file "playerprefs.txt" under persistentDataPath, one "type\tkey\tvalue" a line.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loaded_from;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
		static Dictionary<string, string> Values {
			get {
				if (values == null || loaded_from != FilePath) {
					loaded_from = FilePath;
					values = new Dictionary<string, string>();
					if (File.Exists(loaded_from))
						foreach (var line in File.ReadAllLines(loaded_from)) {
							var cells = line.Split(new[] { '\t' }, 2);
							if (cells.Length == 2) values[Unescape(cells[0])] = Unescape(cells[1]);
						}
				}
				return values;
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
		static string Unescape(string s) {
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
				} else sb.Append(s[i]);
			}
			return sb.ToString();
		}
		static void Put(string key, string v) { Values[key] = v; Save(); }
		static string Get(string key) { string v; return Values.TryGetValue(key, out v) ? v : null; }
		public static void SetInt(string key, int v) { Put(key, v.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float v) { Put(key, v.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string v) { Put(key, v); }
		public static int GetInt(string key, int d = 0) { int r; return int.TryParse(Get(key), out r) ? r : d; }
		public static float GetFloat(string key, float d = 0f) {
			float r;
			return float.TryParse(Get(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : d;
		}
		public static string GetString(string key, string d = "") { return Get(key) ?? d; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() {
			File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)).ToArray());
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Console.Error.WriteLine("exception: " + e); }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	/// Loads from the folder "Resources" beside the program (or RESOURCES_PATH): .txt as TextAsset,
	/// .png as Texture2D, .wav as AudioClip, .bytes as TextAsset; prefabs and shaders the host
	/// registers.
	public static class Resources
	{
		static readonly Dictionary<string, Func<Object>> registered = new Dictionary<string, Func<Object>>();
		public static string Folder {
			get {
				string p = Environment.GetEnvironmentVariable("RESOURCES_PATH");
				return string.IsNullOrEmpty(p) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") : p;
			}
		}
		/// Host: what Load(path) gives that is not a file (prefabs, shaders, fonts).
		public static void Register(string path, Func<Object> load) { registered[path] = load; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type) {
			Func<Object> f;
			if (registered.TryGetValue(path, out f)) {
				var o = f();
				if (o != null && type.IsInstanceOfType(o)) return o;
			}
			string file = Path.Combine(Folder, path);
			if ((type == typeof(Object) || type == typeof(TextAsset)) && File.Exists(file + ".txt"))
				return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".txt"), bytes = File.ReadAllBytes(file + ".txt") };
			if ((type == typeof(Object) || type == typeof(TextAsset)) && File.Exists(file + ".bytes"))
				return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file + ".bytes"), text = File.ReadAllText(file + ".bytes") };
			if ((type == typeof(Object) || typeof(Texture).IsAssignableFrom(type)) && File.Exists(file + ".png"))
				return Texture2D.FromPng(Path.GetFileName(path), File.ReadAllBytes(file + ".png"));
			if ((type == typeof(Object) || type == typeof(AudioClip)) && File.Exists(file + ".wav"))
				return AudioClip.FromWav(Path.GetFileName(path), File.ReadAllBytes(file + ".wav"));
			return null;
		}
		public static Object GetBuiltinResource(Type type, string path) {
			if (type == typeof(Font)) return Font.Builtin(path);
			return Load(path, type);
		}
		public static T GetBuiltinResource<T>(string path) where T : Object { return (T)GetBuiltinResource(typeof(T), path); }
		public static void UnloadAsset(Object asset) { }
		public static void UnloadUnusedAssets() { }
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		public Dictionary<string, string> headers {
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
		public byte[] data {
			get {
				return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")).ToArray()));
			}
		}
	}

	/// An HTTP request on a worker thread: POST when there is data, else GET.
	public sealed class WWW : IDisposable
	{
		volatile bool done;
		public string url { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public bool isDone { get { return done; } }
		public float progress { get { return done ? 1f : 0f; } }
		public float uploadProgress { get { return done ? 1f : 0f; } }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			var t = new Thread(() => Run(postData, headers)) { IsBackground = true };
			t.Start();
		}

		void Run(byte[] post, Dictionary<string, string> headers) {
			try {
				var req = (HttpWebRequest)WebRequest.Create(url);
				req.Timeout = 20000;
				if (headers != null)
					foreach (var h in headers) {
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
						else req.Headers[h.Key] = h.Value;
					}
				if (post != null) {
					req.Method = "POST";
					if (req.ContentType == null) req.ContentType = "application/x-www-form-urlencoded";
					using (var s = req.GetRequestStream()) s.Write(post, 0, post.Length);
				}
				HttpWebResponse res;
				try {
					res = (HttpWebResponse)req.GetResponse();
				} catch (WebException e) when (e.Response is HttpWebResponse) {
					res = (HttpWebResponse)e.Response;
					error = (int)res.StatusCode + " " + res.StatusDescription;
				}
				using (res) {
					var hs = new Dictionary<string, string>();
					hs["STATUS"] = "HTTP/" + res.ProtocolVersion + " " + (int)res.StatusCode + " " + res.StatusDescription;
					foreach (string k in res.Headers.AllKeys) hs[k.ToUpperInvariant()] = res.Headers[k];
					var ms = new MemoryStream();
					using (var s = res.GetResponseStream()) s.CopyTo(ms);
					bytes = ms.ToArray();
					responseHeaders = hs;
				}
			} catch (Exception e) {
				error = e.Message;
			}
			done = true;
		}
		public void Dispose() { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1;
		public RequireComponent(Type t) { m_Type0 = t; }
		public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : Attribute { }

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Floor", "Card", "CardLarge" };
		public static int NameToLayer(string name) { return names.IndexOf(name); }
		public static string LayerToName(int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
		public static int GetMask(params string[] layer_names) {
			int m = 0;
			foreach (var n in layer_names) { int i = NameToLayer(n); if (i >= 0) m |= 1 << i; }
			return m;
		}
	}
}
