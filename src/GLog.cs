/*
 * Queues game log records on disk and uploads them in batches to a log server, and sends one-off
 * requests straight away. AddLog either sends a Values that has an onload callback through
 * PutServer, or writes it to a numbered file in the glogs folder. The saves coroutine keeps
 * reading those files, merges the entries of every "log.xml" batch into one request, sends it, and
 * deletes the files only if that send ended Loaded. Every send goes through put_values_and_init,
 * which first gets a CSRF id/key pair and a user id when missing; put_values then posts the form
 * and parses the XML reply. File access runs on worker threads under the guard lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public partial class GLog : MonoBehaviour
{
  /// <summary>
  /// Read once from the GLOG_SERVER_URL environment variable, with a built-in default. Request
  /// paths such as "csrf.xml" are appended directly, so the base needs its trailing slash.
  /// </summary>
  static readonly string SERVER_URL = System.Environment.GetEnvironmentVariable("GLOG_SERVER_URL") ?? "https://log1.tarot-server.example/tarotglog/";

  const string PATH = "glogs";
  /// <summary>
  /// Highest log file number in use. add_save increments it before naming a new file, and list_logs
  /// raises it to the largest numeric file name on disk, so new numbers continue past files left
  /// from earlier runs.
  /// </summary>
  static int log_no = 0;

  bool force_send_log = false;
  /// <summary>
  /// Real-time seconds the saves loop waits between upload cycles; ForceSendLog cuts the wait
  /// short.
  /// </summary>
  public float put_server_time = 60; // 60sec

	/// <summary>
	/// Clearing the cached CSRF pair makes the next send request a fresh one. Queued log files are
	/// deleted under the lock so a worker thread cannot be reading them at the same time.
	/// </summary>
	public void Reset()
	{
		csrf_id = string.Empty;
		csrf_key = string.Empty;
		lock (guard) {
			List<string> nos = SavePath.List (PATH);
			foreach (string no in nos) {
				SavePath.Delete (no, PATH);
			}
		}
	}

	#region params

	static string csrf_id = string.Empty;
	static string csrf_key = string.Empty;
	public static string uid{
		get{ return Data.uid; }
	}
	static float timeout = 10F;

	/// <summary>
	/// Boxed cache of the flag, where null means it has not been loaded yet. The getter reads the
	/// "changeduname" save once and returns false while nothing is saved; the setter writes through
	/// to disk.
	/// </summary>
	static object _uname_changed = null;
	public static bool uname_changed{
		get{
			if (_uname_changed != null)
				return (bool)_uname_changed;
			object obj = SavePath.DeSerialize ("changeduname");
			if (obj != null){
				_uname_changed = obj;
				return (bool)_uname_changed;
			}
			return false;
		}
		set {
			_uname_changed = value;
			SavePath.Serialize("changeduname", value);
		}
	}

	public static string uname{
		get{ return Data.uname; }
	}
	
	#endregion

	#region single

	// -- Global Unique Instance -- //
	static GLog me;
	/// <summary>
	/// Looks for GLog on the main camera's game object and adds the component if it is absent, so
	/// Camera.main must exist at first access.
	/// </summary>
	public static GLog Instance {
		get {
			if (me == null) {
				me = Camera.main.gameObject.GetComponent<GLog>();
				if (!me)
					me = Camera.main.gameObject.AddComponent<GLog>();
			}
			return me;
		}
	}
	
	void Awake ()
	{
    string back_up_path = SavePath.dataPath;
    // A second GLog destroys itself, so only one instance runs the saves loop.
    if(me && me != this)
    {
      Destroy(this);
      return;
    }

    me = this;
    StartCoroutine("saves");
  }
	
	// Use this for initialization
	void Start ()
	{
	}

	
	#endregion

	#region save_log
	// -- キャッシュリスト -- //
	IEnumerator list_logs (SortedDictionary<int,string> nos)
	{
		// Runs on a worker thread and maps each numeric file name to itself in nos; the ascending
		// key order means older logs are read first. Names that int.Parse rejects are skipped. The
		// coroutine yields every frame until the thread finishes.
		RunThread rt = new RunThread (delegate() {
			lock (guard) {
				List<string> ps = SavePath.List (PATH);
				foreach (string p in ps) {
					try {
						int no = int.Parse (p);
						nos [no] = p;
						if (log_no < no)
							log_no = no;
					} catch {
					}
				}
			}
		});
		while(rt.alive){
			yield return 0;
		}
	}
	
	// ログの状態
	Values.State _log_state = Values.State.None;
	/// <summary>
	/// In this class only ForceSendLog changes it, moving it from None to Sended.
	/// </summary>
	public Values.State log_state {
		get {
			return _log_state;
		}
		protected set {
			_log_state = value;
		}
	}
	
	/// <summary>
	/// Lock shared by every worker step that lists, reads, writes or deletes log files, and by
	/// put_values while it builds and runs a request.
	/// </summary>
	object guard = new object ();
	
	/// <summary>
	/// Each cycle deserializes the queued files one per frame on worker threads. A file that
	/// deserializes to null is deleted. The entries of a "log.xml" batch go into quick_logs and the
	/// file name into erase_logs.
	/// </summary>
	IEnumerator saves ()
	{
    SortedDictionary<int,string> nos = new SortedDictionary<int, string>();
    List<string> erase_logs = new List<string>();
    List<Values> quick_logs = new List<Values>();
    yield return StartCoroutine(list_logs(nos));
		while (true) {
			foreach (string s in nos.Values) {
				yield return 0;
				RunThread rt = new RunThread (delegate() {
					lock (guard) {
						Values values = (Values)SavePath.DeSerialize (s, PATH);
						if (values != null) {
							// Only batches whose path is "log.xml" are merged and marked for
							// erasing; other files stay on disk and are read again each cycle.
							if(values.path == "log.xml") {
								foreach(Values logs in (IEnumerable)values["logs"])
									quick_logs.Add(logs);
	
								values = null;
								erase_logs.Add(s);
							}
						} else {
							SavePath.Delete (s, PATH);
						}
					}
				});
				while(rt.alive)yield return 0;
			}
			
			yield return 0;
			// All collected entries become one "log.xml" request whose "logs" value is the
			// combined list; for example, files holding 2, 1 and 4 entries become a single request
			// with 7 entries.
			if (quick_logs.Count != 0) {
				Values values2 = new Values();
				values2.path = "log.xml";
				values2.Add ("logs", quick_logs);
				// Waits for the CSRF and user setup and the post itself, after which values2.state
				// tells the deletion step whether the send succeeded.
				yield return StartCoroutine (put_values_and_init (values2));
				quick_logs.Clear ();
				
				// The files read are deleted once the send is loaded; after an error they are sent
				// again next cycle.
				RunThread rt = new RunThread (delegate() {
					lock (guard) {
						if (values2.state == Values.State.Loaded)
							foreach(string erase_log in erase_logs)
								SavePath.Delete (erase_log, PATH);
					}
				});
				while(rt.alive)yield return 0;
				erase_logs.Clear ();
			}
			// nos is rebuilt from disk so files written by add_save since the last scan are seen
			// next cycle.
			nos.Clear ();
			RunThread rt2 = new RunThread (delegate() {
				lock (guard) {
					List<string> ps = SavePath.List (PATH);
					foreach (string p in ps) {
						try {
							int no = int.Parse (p);
							nos [no] = p;
						} catch {
						}
					}
				}
			});
			while(rt2.alive)yield return 0;
			
			// Uses realtimeSinceStartup, so Time.timeScale does not stretch the wait, and checks
			// the force flag every frame. With the default of 60, a flag set 10 s into the wait
			// starts the next cycle at once.
			float t = Time.realtimeSinceStartup;
			while (Time.realtimeSinceStartup - t < put_server_time ) {
				yield return 0;
				if (force_send_log) {
					force_send_log = false;
					break;
				}
			}
		}
	}

	public void ForceSendLog ()
	{
		force_send_log = true;
		if (log_state == Values.State.None)
			log_state = Values.State.Sended;
	}

	// ログファイルに追加
	public void AddLog (Values values)
	{
		// A record with a callback is sent immediately, since its caller waits for the reply;
		// other records are queued on disk for the batch loop.
		if (values.onload != null) {
			PutServer (values);
		} else {
			StartCoroutine ("add_save", values);
		}
	}

	IEnumerator add_save (Values values)
	{
		// The increment and the write happen together under the lock, so no scan or deletion runs
		// between choosing the number and creating the file.
		RunThread rt = new RunThread (delegate() {
		lock (guard) {
				++log_no;
				SavePath.Serialize(log_no.ToString(), values, PATH);
			}
		});
		while(rt.alive)yield return 0;
	}

	#endregion

	public Coroutine PutServer (Values values)
	{
		return StartCoroutine ("put_values_and_init", values);
	}
	
	/// <summary>
	/// Repeats while a new user id was just issued. A missing pair is requested from csrf.xml,
	/// passing uid when known; if the pair is still empty, the request is marked Error and onload
	/// gets null. With no uid, user.xml registers a user, and a reply with exactly one &lt;user&gt;
	/// element saves its attributes to Data and clears the pair, so the next pass fetches a pair
	/// for the new uid.
	/// </summary>
	IEnumerator put_values_and_init (Values values)
	{
		//値の送信初期化処理
		bool get_userid = false;
		do {
			get_userid = false;
			if (string.IsNullOrEmpty (csrf_id) || string.IsNullOrEmpty (csrf_key)) {
				Values csrf_values = new Values ();
				csrf_values.path = "csrf.xml";
				if(!string.IsNullOrEmpty(uid)){
					csrf_values.Add("uid", uid);
				}
				yield return StartCoroutine ("put_values", csrf_values);
				if (string.IsNullOrEmpty (csrf_id) || string.IsNullOrEmpty (csrf_key)) {
					values.state = Values.State.Error;
					if (values.onload != null)
						values.onload (null);
					yield break;
				}
			}
			if (string.IsNullOrEmpty (uid)) {
				Values user_values = new Values ();
				user_values.path = "user.xml";
				if(!string.IsNullOrEmpty(uname)){
					user_values.Add("usr_name", uname);
				}
				user_values.onload = delegate(XmlDocument doc) {
					if (doc == null)
						return;
					XmlNodeList nodelist = doc.GetElementsByTagName ("user");
					if (nodelist.Count == 1) {
						XmlElement element = (XmlElement)nodelist [0];
						Data.uid = element.GetAttribute ("uid");
						Data.uname = element.GetAttribute("usr_name");
						Data.invitation_id = element.GetAttribute("invitation");
						Data.ukey = element.GetAttribute("ukey");
						Data.Save();
						csrf_id = string.Empty;
						csrf_key = string.Empty;
						get_userid = true;
					}
				};
				yield return StartCoroutine ("put_values", user_values);
			}
		} while (get_userid);
		// A pending name change is sent with the user's key. The flag clears only when a reply
		// document arrives, so a failed attempt is retried on the next send.
		if(uname_changed && !string.IsNullOrEmpty(uname)){
			Values user_values = new Values ();
			user_values.path = "username.xml";
			user_values.Add("usr_name", uname);
			user_values.Add("ukey", Data.ukey);
			user_values.onload = delegate(XmlDocument doc) {
				if(doc == null)return;
				uname_changed = false;
			};
			yield return StartCoroutine ("put_values", user_values);
		}

		//指示された送信処理
		yield return StartCoroutine ("put_values", values);
	}

	//値をサーバに送る
	IEnumerator put_values (Values values)
	{
		// Adds uid, csr_id and an "agent" hash of language, platform and screen size to the
		// values, plus the app version when one is available. It then posts the form with the
		// csr_key header and gzip accepted.
		XmlDocument doc = null;
		
		WWW www = null;
		putting_values.Add (values);
		lock (guard) {
			values.state = Values.State.Loading;
			if (!string.IsNullOrEmpty (uid))
				values.Add ("uid", uid);
			if (!string.IsNullOrEmpty (csrf_id))
				values.Add ("csr_id", csrf_id);
			values.Add ("agent", Values.Hash (
				"lang", Application.systemLanguage.ToString (),
				"platform", Application.platform.ToString (),
				"screen", Screen.width + "x" + Screen.height));
			WWWForm form = values.form;
			string bundle_version = MobileBundleVersion.GetAppVersion();
			if(bundle_version != null){
				form.AddField("version", bundle_version);
			}
			Dictionary<string, string> headers = new Dictionary<string, string> ();

			if (!string.IsNullOrEmpty (csrf_key))
				headers ["csr_key"] = csrf_key;
			headers ["Accept-Encoding"] = "gzip";
			www = new WWW (SERVER_URL + values.path, form.data, headers);
			bool timeout_flag = false;
			float start_time = Time.realtimeSinceStartup;
			float old_progress = 0;
			// The timeout counts time without progress: start_time resets whenever the upload plus
			// download progress changes. A slow but moving transfer keeps going, while 10 s with
			// no change marks the request Error.
			while (!www.isDone && www.error == null) {
				if (old_progress != www.uploadProgress + www.progress) {
					start_time = Time.realtimeSinceStartup;
					old_progress = www.uploadProgress + www.progress;
				}
				if (timeout < Time.realtimeSinceStartup - start_time) {
					Debug.Log ("PutServer TimeOut");
					values.state = Values.State.Error;
					timeout_flag = true;
					break;
				}
				yield return 0;
			}

			int put_server_statuscode = 0;
			if (!timeout_flag) {
				if (www.isDone) {
					foreach (KeyValuePair<string, string> kvp in www.responseHeaders) {
						string rstatus = kvp.Value;
						Regex reg = new Regex("^HTTP/[\\d\\.]+ ([\\d]+)");
						Match m = reg.Match(rstatus);
						if (m.Success) {
							put_server_statuscode = int.Parse(m.Groups[1].Value);
							break;
						}
					}
					if (put_server_statuscode == 0) {
						if (!string.IsNullOrEmpty(www.error)) {       
							Match m = Regex.Match(www.error, "^[\\d]{3}");
							if (m.Success) {
								put_server_statuscode = int.Parse(m.Value);
							}
						} else {
							put_server_statuscode = 200;
						}
					}
				}
				// Only 200 and 100 count as success. Gzip encoding and the
				// application/glog-encrypted content type are matched without regard to case.
				if (put_server_statuscode == 200 || put_server_statuscode == 100) {
					bool encrypt = false;
					string compress = null;
					foreach (KeyValuePair<string, string> kvp in www.responseHeaders) {
						if (string.IsNullOrEmpty (kvp.Key))
							continue;
						string header_name = kvp.Key.ToLower ();
						if (header_name == "content-encoding" && kvp.Value.ToLower () == "gzip") {
							compress = "gzip";
						} else if (header_name == "content-type" && kvp.Value.ToLower () == "application/glog-encrypted") {
							encrypt = true;
						}
					}

					string response = null;
					// Decompresses the reply, and decrypts it if flagged, on a worker thread. Any
					// exception leaves response null, so the next step retries the bytes as
					// uncompressed data.
					if (compress == "gzip") {
						byte[] wbuf = www.bytes;
						RunThread grt = new RunThread (delegate() {
							try {
								GZipInputStream gz = new GZipInputStream (new MemoryStream (wbuf));
								if (encrypt) {
									Crypter c = new Crypter (csrf_id + SavePath.SALT, csrf_key + SavePath.PASSWD);
									using (Stream z = c.WrapDecrypt(gz)) {
										StreamReader sr = new StreamReader (z);
										response = sr.ReadToEnd ();
									}
								} else {
									StreamReader sr = new StreamReader (gz);
									response = sr.ReadToEnd ();
								}
								gz.Close ();
							} catch {
							}
						});
						while (grt.alive) {
							yield return 0;
						}
					}
					if (response == null) {
						if (encrypt) {
							byte[] wbuf = www.bytes;
							RunThread grt = new RunThread (delegate() {
								Crypter c = new Crypter (csrf_id + SavePath.SALT, csrf_key + SavePath.PASSWD);
								using (Stream z = c.WrapDecrypt(new MemoryStream(wbuf))) {
									StreamReader sr = new StreamReader (z);
									response = sr.ReadToEnd ();
								}
							});
							while (grt.alive) {
								yield return 0;
							}
						} else {
							response = www.text;
						}
					}
					//parse xml
					RunThread rt = new RunThread (delegate() {
						doc = new XmlDocument ();
						doc.LoadXml (response);
						XmlNodeList xnodelist = doc.GetElementsByTagName ("csrf");
						foreach (XmlElement element in xnodelist) {
							string csr_id_str = element.GetAttribute ("csr_id");
							if (!string.IsNullOrEmpty (csr_id_str)) {
								csrf_id = csr_id_str;
							}
							csr_id_str = element.GetAttribute ("csr_key");
							if (!string.IsNullOrEmpty (csr_id_str)) {
								csrf_key = csr_id_str;
							}
						}	
					});
					while (rt.alive) {
						yield return 0;
					}

					values.state = Values.State.Loaded;
				} else {
					values.state = Values.State.Error;
					Debug.Log ("PutServer Error:" + www.error + ", " + put_server_statuscode);
					try {
						foreach (KeyValuePair<string, string> kvp in www.responseHeaders) {
							Debug.Log ("ResponseHeader:" + kvp.Key + ":" + kvp.Value);
						}
					} catch {
					}
				}
				// A 403 drops the CSRF pair so the next put_values_and_init requests a new one.
				if (put_server_statuscode == 403) {        
					csrf_id = null;
					csrf_key = null;
				}

			}
		}
		// onload receives the parsed document on success and null after a timeout or a non-success
		// status.
		if (values.onload != null)
			values.onload (doc);
		putting_values.Remove (values);
	}
	
	/// <summary>
	/// Requests in flight: put_values adds each request when it starts and removes it when it
	/// finishes.
	/// </summary>
	List<Values> putting_values = new List<Values> ();

	#region values

	[Serializable]
	public partial class Values : IEnumerable<KeyValuePair<object,object>>
	{
		/// <summary>
		/// Parallel lists keep keys in insertion order. Lookups use IndexOf, so keys compare by
		/// Equals and each key appears once.
		/// </summary>
		List<object> keys = new List<object> ();
		List<object> vals = new List<object> ();
		public string path;
		public Callback onload;
		public State state;

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}

		/// <summary>
		/// Current UTC time as "yyyy/MM/dd HH:mm:ss", used for log timestamps.
		/// </summary>
		public static string utc {
			get {
				return DateTime.UtcNow.ToString ("yyyy/MM/dd HH:mm:ss");
			}
		}
		/// <summary>
		/// Adds the current local-minus-UTC offset; at UTC+9, a time of 00:00:00 becomes 09:00:00.
		/// </summary>
		public static DateTime utc2local (string utc_str)
		{
			DateTime utcdt = DateTime.Parse (utc_str);
			DateTime ldt = utcdt + (DateTime.Now - DateTime.UtcNow);
			return ldt;
		}
		
		/// <summary>
		/// Reading a missing key returns null; writing a missing key appends it.
		/// </summary>
		public object this [object key] {
			get {
				int index = keys.IndexOf (key);
				if (0 <= index) {
					return vals [index];
				} 
				return null;
			} 
			set {
				int index = keys.IndexOf (key);
				if (0 <= index) {
					vals [index] = value;
				} else {
					Add (key, value);
				}
			}
		}
		
		public IEnumerator<KeyValuePair<object,object>> GetEnumerator ()
		{
			int i = 0;
			while (i < keys.Count) {
				KeyValuePair<object,object> kvp = new KeyValuePair<object, object> (keys [i], vals [i]);
				yield return kvp;
				++i;
			}
			yield break;
		}
		
		public delegate void Callback (XmlDocument res);
		
		public void Add (object key, object val)
		{
			int index = keys.IndexOf (key);
			if (0 <= index) {
				vals [index] = val;
			} else {
				keys.Add (key);
				vals.Add (val);
			}
		}
		
		/// <summary>
		/// Arguments alternate key and value, and each key is converted with ToString. An odd
		/// trailing argument is dropped, so 5 arguments give 2 pairs. A repeated key keeps its last
		/// value.
		/// </summary>
		public static Values Hash (params object[] objects)
		{
			Values values = new Values ();
			int count = objects.Length;
			count -= count % 2;
			for (int i = 0; i < count; i += 2) {
				values.Add (objects [i].ToString (), objects [i + 1]);
			}
			return values;
		}
		
		/// <summary>
		/// Each access builds a new WWWForm filled by ChangeKeys.
		/// </summary>
		public WWWForm form {
			get{
				WWWForm wf = new WWWForm ();
				ChangeKeys (this, wf, null);
				return wf;		
			}
		}

		public enum State
		{
			None,
			Sended,
			Loading,
			Loaded,
			Error
		}

		public void Send ()
		{
			this.state = Values.State.Sended;
			GLog.Instance.AddLog (this);
		}

		/// <summary>
		/// With a callback, AddLog sends the request immediately instead of queuing it on disk.
		/// </summary>
		public void Send (Values.Callback onload)
		{
			this.state = Values.State.Sended;
			this.onload = onload;
			GLog.Instance.AddLog (this);
		}
	}
	#endregion
}
