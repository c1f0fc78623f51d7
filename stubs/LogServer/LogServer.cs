// Stands in for the app's log server (GLog.SERVER_URL), which can't be had: a plain HTTP program
// on 127.0.0.1 that answers the POSTs GLog makes, with the XML bodies GLog, ServerData and Reward
// read. Answers are plain: not compressed, not encrypted (GLog then reads www.text).
//
// Start: mono LogServer.exe PORT DATA_DIR   and point the app at it with
//        GLOG_SERVER_URL=http://127.0.0.1:PORT/
//
// DATA_DIR holds:
//   terms/       the server-side files term.xml and file.xml send (infos.txt, rewards.txt, ...)
//   users.txt    registered users, one a line: uid, usr_name, invitation, ukey (tab-separated)
//   csrf.txt     the csrf pairs handed out, one a line: csr_id, csr_key
//   logs.txt     every log received by log.xml, one a line: uid, then the log's fields
//   points.txt   offerwall points, one a line: uid, site, code, point (written by hand or tests)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

public static class LogServer
{
	static string data_dir;
	static string terms_dir;
	static readonly Dictionary<string, string> csrfs = new Dictionary<string, string>();
	static readonly List<string[]> users = new List<string[]>();
	static readonly Encoding utf8 = new UTF8Encoding(false);

	const string UTC_FORMAT = "yyyy/MM/dd HH:mm:ss";

	public static int Main(string[] args)
	{
		if (args.Length < 2) {
			Console.Error.WriteLine("usage: LogServer.exe PORT DATA_DIR");
			return 2;
		}
		int port = int.Parse(args[0]);
		data_dir = Path.GetFullPath(args[1]);
		terms_dir = Path.Combine(data_dir, "terms");
		Directory.CreateDirectory(terms_dir);
		foreach (string[] row in ReadRows("csrf.txt", 2))
			csrfs[row[0]] = row[1];
		users.AddRange(ReadRows("users.txt", 4));

		HttpListener listener = new HttpListener();
		string prefix = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(prefix);
		listener.Start();
		Console.WriteLine("LogServer listening on " + prefix + " (data " + data_dir + ")");
		Console.Out.Flush();
		// One request at a time, so the data files need no locking.
		while (true) {
			HttpListenerContext ctx = listener.GetContext();
			try {
				Handle(ctx);
			} catch (Exception e) {
				Console.Error.WriteLine(e);
				try {
					Reply(ctx, 500, null);
				} catch {
				}
			}
		}
	}

	static void Handle(HttpListenerContext ctx)
	{
		HttpListenerRequest req = ctx.Request;
		// The last part of the path is the request (values.path), whatever folder GLOG_SERVER_URL
		// names.
		string path = req.Url.AbsolutePath;
		path = path.Substring(path.LastIndexOf('/') + 1);
		if (req.HttpMethod != "POST") {
			Reply(ctx, 405, null);
			return;
		}
		Form form;
		using (StreamReader sr = new StreamReader(req.InputStream, utf8))
			form = new Form(sr.ReadToEnd());

		// Every request but csrf.xml carries a pair from csrf.xml: csr_id as a field, csr_key as a
		// header. Any other pair gets 403, on which GLog drops its pair and fetches a new one.
		if (path != "csrf.xml") {
			string id = form.Get("csr_id");
			string key;
			if (id == null || !csrfs.TryGetValue(id, out key) || key != req.Headers["csr_key"]) {
				Reply(ctx, 403, null);
				return;
			}
		}

		StringBuilder sb = new StringBuilder();
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.OmitXmlDeclaration = true;
		using (XmlWriter w = XmlWriter.Create(sb, settings)) {
			w.WriteStartElement("response");
			switch (path) {
			case "csrf.xml":
				Csrf(w);
				break;
			case "user.xml":
				User(w, form);
				break;
			case "username.xml":
				if (!UserName(w, form)) {
					Reply(ctx, 403, null);
					return;
				}
				break;
			case "term.xml":
				Term(w, form);
				break;
			case "file.xml":
				Files(w, form);
				break;
			case "log.xml":
				Log(form);
				break;
			case "advertisementpoint.xml":
				Points(w, form);
				break;
			default:
				Reply(ctx, 404, null);
				return;
			}
			w.WriteEndElement();
		}
		Reply(ctx, 200, sb.ToString());
	}

	static void Reply(HttpListenerContext ctx, int status, string xml)
	{
		HttpListenerResponse res = ctx.Response;
		res.StatusCode = status;
		byte[] bufs = utf8.GetBytes(xml ?? string.Empty);
		if (xml != null)
			res.ContentType = "text/xml; charset=utf-8";
		res.ContentLength64 = bufs.Length;
		res.OutputStream.Write(bufs, 0, bufs.Length);
		res.Close();
	}

	// <csrf csr_id="…" csr_key="…"/>
	static void Csrf(XmlWriter w)
	{
		string id = Guid.NewGuid().ToString("N");
		string key = Guid.NewGuid().ToString("N");
		csrfs[id] = key;
		AppendRow("csrf.txt", id, key);
		w.WriteStartElement("csrf");
		w.WriteAttributeString("csr_id", id);
		w.WriteAttributeString("csr_key", key);
		w.WriteEndElement();
	}

	// Registers a new user: <user uid="…" usr_name="…" invitation="…" ukey="…"/>
	static void User(XmlWriter w, Form form)
	{
		int uid = 0;
		foreach (string[] u in users) {
			int n;
			if (int.TryParse(u[0], out n) && uid < n)
				uid = n;
		}
		string[] user = new string[] {
			(uid + 1).ToString(),
			form.Get("usr_name") ?? string.Empty,
			Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(),
			Guid.NewGuid().ToString("N")
		};
		users.Add(user);
		SaveUsers();
		WriteUser(w, user);
	}

	// Stores a changed name when uid and ukey match a user.
	static bool UserName(XmlWriter w, Form form)
	{
		string[] user = FindUser(form.Get("uid"));
		string name = form.Get("usr_name");
		if (user == null || name == null || user[3] != form.Get("ukey"))
			return false;
		user[1] = name;
		SaveUsers();
		WriteUser(w, user);
		return true;
	}

	static void WriteUser(XmlWriter w, string[] user)
	{
		w.WriteStartElement("user");
		w.WriteAttributeString("uid", user[0]);
		w.WriteAttributeString("usr_name", user[1]);
		w.WriteAttributeString("invitation", user[2]);
		w.WriteAttributeString("ukey", user[3]);
		w.WriteEndElement();
	}

	static string[] FindUser(string uid)
	{
		foreach (string[] u in users) {
			if (u[0] == uid)
				return u;
		}
		return null;
	}

	static void SaveUsers()
	{
		StringBuilder sb = new StringBuilder();
		foreach (string[] u in users)
			sb.Append(string.Join("\t", Array.ConvertAll(u, Escape))).Append('\n');
		File.WriteAllText(Path.Combine(data_dir, "users.txt"), sb.ToString(), utf8);
	}

	// Every file of terms/ changed after last_modified (all of them without it).
	static void Term(XmlWriter w, Form form)
	{
		DateTime last = DateTime.MinValue;
		string last_modified = form.Get("last_modified");
		if (last_modified != null)
			last = ParseTime(last_modified);
		string[] paths = Directory.GetFiles(terms_dir);
		Array.Sort(paths, StringComparer.Ordinal);
		foreach (string p in paths) {
			if (last < Utc(p))
				WriteFile(w, p);
		}
	}

	// The requested files of terms/; names not found are left out.
	static void Files(XmlWriter w, Form form)
	{
		foreach (string name in form.Values("files")) {
			string p = Path.Combine(terms_dir, name);
			if (name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(p))
				WriteFile(w, p);
		}
	}

	// <file src="name" utc="yyyy/MM/dd HH:mm:ss" type="text|base64">content</file>
	static void WriteFile(XmlWriter w, string p)
	{
		byte[] bufs = File.ReadAllBytes(p);
		string text = Text(bufs);
		w.WriteStartElement("file");
		w.WriteAttributeString("src", Path.GetFileName(p));
		w.WriteAttributeString("utc", Utc(p).ToString(UTC_FORMAT, CultureInfo.InvariantCulture));
		w.WriteAttributeString("type", text != null ? "text" : "base64");
		w.WriteString(text ?? Convert.ToBase64String(bufs));
		w.WriteEndElement();
	}

	// UTF-8 text without NUL, or null for a binary file.
	static string Text(byte[] bufs)
	{
		if (Array.IndexOf(bufs, (byte)0) >= 0)
			return null;
		try {
			string text = new UTF8Encoding(false, true).GetString(bufs);
			return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
		} catch (DecoderFallbackException) {
			return null;
		}
	}

	// Whole seconds, as utc is sent, so the last_modified the app sends back equals it.
	static DateTime Utc(string p)
	{
		DateTime t = File.GetLastWriteTimeUtc(p);
		return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond);
	}

	// The app sends back the DateTime it saved, written the way its culture writes dates.
	static DateTime ParseTime(string s)
	{
		DateTime t;
		if (DateTime.TryParseExact(s, UTC_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)
			|| DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out t)
			|| DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
			return t;
		return DateTime.MinValue;
	}

	// Appends each log of the batch to logs.txt, one a line: uid, tab, its fields as key=value
	// joined with '&' (nested keys as vals[reason]).
	static void Log(Form form)
	{
		StringBuilder sb = new StringBuilder();
		string uid = form.Get("uid") ?? string.Empty;
		foreach (List<KeyValuePair<string, string>> log in form.Groups("logs")) {
			sb.Append(Escape(uid)).Append('\t');
			for (int i = 0; i < log.Count; i++) {
				if (i != 0)
					sb.Append('&');
				if (log[i].Key.Length != 0)
					sb.Append(Escape(log[i].Key)).Append('=');
				sb.Append(Escape(log[i].Value));
			}
			sb.Append('\n');
		}
		File.AppendAllText(Path.Combine(data_dir, "logs.txt"), sb.ToString(), utf8);
	}

	// <point site="…" code="…" point="…"/> for each row of points.txt with the sender's uid.
	static void Points(XmlWriter w, Form form)
	{
		string uid = form.Get("uid");
		foreach (string[] row in ReadRows("points.txt", 4)) {
			if (row[0] != uid)
				continue;
			w.WriteStartElement("point");
			w.WriteAttributeString("site", row[1]);
			w.WriteAttributeString("code", row[2]);
			w.WriteAttributeString("point", row[3]);
			w.WriteEndElement();
		}
	}

	static List<string[]> ReadRows(string file, int columns)
	{
		List<string[]> rows = new List<string[]>();
		string p = Path.Combine(data_dir, file);
		if (!File.Exists(p))
			return rows;
		foreach (string line in File.ReadAllLines(p, utf8)) {
			string[] row = line.Split('\t');
			if (row.Length < columns)
				continue;
			for (int i = 0; i < row.Length; i++)
				row[i] = Uri.UnescapeDataString(row[i]);
			rows.Add(row);
		}
		return rows;
	}

	static void AppendRow(string file, params string[] row)
	{
		File.AppendAllText(Path.Combine(data_dir, file), string.Join("\t", Array.ConvertAll(row, Escape)) + "\n", utf8);
	}

	// Keeps a value on one line of a tab-separated or key=value&… file.
	static string Escape(string s)
	{
		return s.Replace("%", "%25").Replace("&", "%26").Replace("=", "%3D")
			.Replace("\t", "%09").Replace("\r", "%0D").Replace("\n", "%0A");
	}
}
