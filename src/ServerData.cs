/*
 * Downloads, caches and applies term data sent by the server. LoadTerm asks the server for term
 * files, and term_loaded writes them under SERVER_TERMS_PATH and rebuilds the cached adventure
 * rules. CheckAdventure picks the rules for a group, category and adventure, and CalcTerm merges
 * those whose ServerParser condition holds now. TermText and LimitText format the merged result
 * for display. IndividualFiles fetches named files into SERVER_IMG_PATH in one request, and the
 * flag methods keep a separate store used by daily conditions.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ServerData
{
	public const string SERVER_TERMS_PATH = "serverterms";
	public const string SERVER_IMG_PATH = "Imgs";

	/// <summary>
	/// List of file names to fetch. Add skips names already listed or already cached, so Load asks
	/// only for missing files.
	/// </summary>
	public class IndividualFiles : List<string>
	{
		public delegate void LoadedFunc(bool success);

		private GLog.Values values;

		public IndividualFiles()
		{

		}

		public new void Add(string file)
		{
			if (this.Contains(file) || ServerData.IndividualFiles.Get(file) != null)
			{
				return;
			}
			base.Add(file);
		}

		public static object Get(string file)
		{
			// Names are escaped with Uri.EscapeDataString both here and when Load saves them, so
			// lookups match the stored names.
			file = Uri.EscapeDataString(file);
			return SavePath.DeSerialize(file, SERVER_IMG_PATH);
		}

		public GLog.Values Load(ServerData.IndividualFiles.LoadedFunc func)
		{
			// With nothing to fetch, func is called with true at once, no request is sent and null
			// is returned.
			if (base.Count == 0)
			{
				if (func != null)
				{
					func(true);
				}
				return null;
			}
			this.values = GLog.Values.Hash("files", this);
			this.values.path = "file.xml";
			this.values.Send(delegate(XmlDocument doc)
			{
				if (doc == null)
				{
					if (func != null)
					{
						func(false);
					}
					return;
				}
				// Files are written inside the delegate given to RunThread. func(true) follows
				// once every file element has been written.
				new RunThread(delegate
				{
					foreach (XmlElement xmlElement in doc.GetElementsByTagName("file"))
					{
						string innerText = xmlElement.InnerText;
						string src = xmlElement.GetAttribute("src");
						src = Uri.EscapeDataString(src);
						string type = xmlElement.GetAttribute("type");
						if (type == "base64")
						{
							byte[] bufs = Convert.FromBase64String(innerText);
							SavePath.Serialize(src, bufs, SERVER_IMG_PATH);
						}
						else
						{
							SavePath.Serialize(src, innerText, SERVER_IMG_PATH);
						}
					}
					if (func != null)
					{
						func(true);
					}
				});
			});
			return this.values;
		}
	}

	public static GLog.Values term_values;

	private static ResourceStrings term_resource_datas;

	private static Dictionary<string, string> term_texts;

	static ServerData()
	{
		// Display labels for term keys; TermText prints only keys found in this table.
		ServerData.term_texts = new Dictionary<string, string>();
		ServerData.term_texts.Add("stamina", "スタミナ");
		ServerData.term_texts.Add("sper", "ドロップ率");
		ServerData.term_texts.Add("exp", "経験値");
		ServerData.term_texts.Add("max_hp", "MAX HP");
		ServerData.term_texts.Add("hp", "HP");
		ServerData.term_texts.Add("atk", "攻撃力");
		ServerData.term_texts.Add("def", "防御力");
		ServerData.term_texts.Add("luk", "運");
		ServerData.term_texts.Add("sp", "初期SP");
		ServerData.term_texts.Add("max_sp", "MAX SP");
		ServerData.term_texts.Add("cost", "コスト");
		ServerData.term_texts.Add("monster_lv", "敵LV");
		ServerData.term_texts.Add("crystal", "クリスタル");
		ServerData.term_texts.Add("friend", "フレンドポイント");
	}

	public static void Reset()
	{
		// Clears the saved term files and stamps, so the next LoadTerm sends no last_modified or
		// last_version.
		SavePath.Clear(SERVER_TERMS_PATH);
		ServerData.term_values = null;
		ServerData.term_resource_datas = null;
	}

	public static void LoadTerm()
	{
		// The stamps saved by the last load that wrote files are sent along with the request when
		// they exist.
		GLog.Values values = GLog.Values.Hash();
		object saved = SavePath.DeSerialize("last_modified", SERVER_TERMS_PATH);
		if (saved != null)
		{
			values.Add("last_modified", saved);
		}
		saved = SavePath.DeSerialize("last_version", SERVER_TERMS_PATH);
		if (saved != null)
		{
			values.Add("last_version", saved);
		}
		values.path = "term.xml";
		values.Send(new GLog.Values.Callback(ServerData.term_loaded));
		ServerData.term_values = values;
	}

	private static void term_loaded(XmlDocument doc)
	{
		if (doc == null)
		{
			return;
		}
		// Starting point for finding the newest utc attribute among the files written.
		DateTime last_modified = DateTime.Parse("2000/01/01");
		bool written = false;
		foreach (XmlElement xmlElement in doc.GetElementsByTagName("file"))
		{
			string src = xmlElement.GetAttribute("src");
			// Names that are rooted, contain invalid path characters or have a '..' segment are
			// not written.
			if (!ServerData.IsRelativeTermName(src))
			{
				continue;
			}
			string innerText = xmlElement.InnerText;
			string type = xmlElement.GetAttribute("type");
			if (type == "base64")
			{
				byte[] bufs = Convert.FromBase64String(innerText);
				SavePath.Serialize(src, bufs, SERVER_TERMS_PATH);
			}
			else
			{
				SavePath.Serialize(src, innerText, SERVER_TERMS_PATH);
			}
			string utc = xmlElement.GetAttribute("utc");
			DateTime file_time = DateTime.Parse(utc);
			if (last_modified.Ticks < file_time.Ticks)
			{
				last_modified = file_time;
			}
			written = true;
		}
		// The stamps change only when at least one file was written, but the adventure cache is
		// rebuilt from disk either way.
		if (written)
		{
			SavePath.Serialize("last_modified", last_modified, SERVER_TERMS_PATH);
			SavePath.Serialize("last_version", MobileBundleVersion.GetAppVersion(), SERVER_TERMS_PATH);
		}
		ServerData.term_resource_datas = null;
		string adventures = (string)SavePath.DeSerialize("term_adventures.txt", SERVER_TERMS_PATH);
		if (adventures != null)
		{
			ServerData.term_resource_datas = ResourceStrings.Parse(adventures);
		}
	}

	private static bool IsRelativeTermName(string name)
	{
		if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(name))
		{
			return false;
		}
		// Splitting on both separators catches '..' written with either one, so 'a\..\b' is
		// rejected as well.
		foreach (string part in name.Split('/', '\\'))
		{
			if (part == "..")
			{
				return false;
			}
		}
		return true;
	}

	public static List<string> GetInformations()
	{
		List<string> notes = new List<string>();
		string bufs = (string)SavePath.DeSerialize("infos.txt", SERVER_TERMS_PATH);
		if (bufs != null)
		{
			ResourceStrings resourceStrings = ResourceStrings.Parse(bufs);
			foreach (ResourceHash resourceHash in resourceStrings)
			{
				if (ServerData.CheckTerm(resourceHash["calc"]))
				{
					notes.Add(resourceHash["note"]);
				}
			}
		}
		return notes;
	}

	/// <summary>
	/// A category or adventure of 0 in a row acts as a wildcard. For a query of group 3, category
	/// 2, adventure 5, the rows (3,2,5), (3,2,0), (3,0,0) and (3,0,5) match, while (3,1,0) and
	/// (3,2,7) do not. With category_no 0, only rows with category 0 match, whatever their
	/// adventure.
	/// </summary>
	public static ResourceHash CheckAdventure(int group_no, int category_no, int adventure_no)
	{
		// Loads the cache lazily when term_loaded has not filled it during this run.
		if (ServerData.term_resource_datas == null)
		{
			string bufs = (string)SavePath.DeSerialize("term_adventures.txt", SERVER_TERMS_PATH);
			if (bufs != null)
			{
				ServerData.term_resource_datas = ResourceStrings.Parse(bufs);
			}
		}
		if (ServerData.term_resource_datas == null)
		{
			return null;
		}
		List<ResourceHash> matches = new List<ResourceHash>();
		foreach (ResourceHash resourceHash in ServerData.term_resource_datas)
		{
			if (resourceHash.Int("group") == group_no)
			{
				if (category_no == 0)
				{
					if (resourceHash.Int("category") != 0)
					{
						continue;
					}
				}
				else
				{
					int category = resourceHash.Int("category");
					if (category != category_no && category != 0)
					{
						continue;
					}
					if (adventure_no == 0)
					{
						if (resourceHash.Int("adventure") != 0)
						{
							continue;
						}
					}
					else
					{
						int adventure = resourceHash.Int("adventure");
						if (adventure != adventure_no && adventure != 0)
						{
							continue;
						}
					}
				}
				matches.Add(resourceHash);
			}
		}
		if (matches.Count == 0)
		{
			return null;
		}
		return ServerData.CalcTerm(matches);
	}

	public static bool CheckTerm(string calc)
	{
		// ResetTimeEnd clears the time units marked by an earlier rule. The result is whether calc
		// evaluates to nonzero now.
		ServerParser serverParser = new ServerParser();
		serverParser.ResetTimeEnd();
		return serverParser.Check(calc);
	}

	public static ResourceHash CalcTerm(List<ResourceHash> selects)
	{
		ServerParser serverParser = new ServerParser();
		ResourceHash merged = new ResourceHash();
		foreach (ResourceHash rule in selects)
		{
			serverParser.ResetTimeEnd();
			if (serverParser.Check(rule["calc"]))
			{
				bool overwrite = false;
				// c_dt means the condition reads no clock value, so the rule has no end and may
				// always overwrite.
				DateTime t = serverParser.SecondToEnd();
				if (t == ServerParser.c_dt)
				{
					overwrite = true;
				}
				else
				{
					string time_limit;
					// TIME_LIMIT keeps the earliest end found so far, and a rule may overwrite
					// existing keys only if it ends before that. The value is written with
					// ToString and read back with DateTime.Parse.
					if (merged.TryGetValue("TIME_LIMIT", out time_limit))
					{
						if (t < DateTime.Parse(time_limit))
						{
							merged["TIME_LIMIT"] = t.ToString();
							overwrite = true;
						}
					}
					else
					{
						merged["TIME_LIMIT"] = t.ToString();
						overwrite = true;
					}
				}
				foreach (KeyValuePair<string, string> keyValuePair in rule.Hash("vals"))
				{
					// Keys not yet present are always taken, whatever the end of the rule.
					if (merged.ContainsKey(keyValuePair.Key))
					{
						if (overwrite)
						{
							merged[keyValuePair.Key] = keyValuePair.Value;
						}
					}
					else
					{
						merged[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}
		}
		return merged;
	}

	public static string TermText(ResourceHash term)
	{
		if (term == null)
		{
			return string.Empty;
		}
		StringBuilder stringBuilder = new StringBuilder();
		foreach (KeyValuePair<string, string> keyValuePair in term)
		{
			string label;
			if (ServerData.term_texts.TryGetValue(keyValuePair.Key, out label))
			{
				// Percent values are shown relative to 100: 120 gives '+20%', 80 gives '-20%' and
				// exactly 100 is left out. Other values print with a sign, so 5 shows as '+5' and
				// -3 as '-3', and 0 is left out.
				if (term[keyValuePair.Key + "_unit"] == "%")
				{
					int percent = int.Parse(keyValuePair.Value);
					if (percent == 100)
					{
						continue;
					}
					if (stringBuilder.Length != 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(label);
					stringBuilder.Append(":");
					if (100 < percent)
					{
						stringBuilder.Append("+");
						stringBuilder.Append(percent - 100);
						stringBuilder.Append("%");
					}
					else
					{
						stringBuilder.Append("-");
						stringBuilder.Append(100 - percent);
						stringBuilder.Append("%");
					}
				}
				else
				{
					int val = int.Parse(keyValuePair.Value);
					if (val == 0)
					{
						continue;
					}
					if (stringBuilder.Length != 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(label);
					stringBuilder.Append(":");
					if (0 < val)
					{
						stringBuilder.Append("+");
						stringBuilder.Append(val);
					}
					else
					{
						stringBuilder.Append("-");
						stringBuilder.Append(-val);
					}
				}
			}
		}
		return stringBuilder.ToString();
	}

	public static string LimitText(string term_time)
	{
		if (term_time == null)
		{
			return string.Empty;
		}
		// Whole minutes left, truncated: 90 minutes shows as 1 hour and 3000 minutes as 2 days.
		// Under one minute, including times already past, a fixed message is returned.
		int minutes = (int)(DateTime.Parse(term_time) - DateTime.Now).TotalMinutes;
		if (minutes < 1)
		{
			return "終わりそう";
		}
		if (minutes < 60)
		{
			return "あと" + minutes + "分";
		}
		if (minutes < 1440)
		{
			return "あと" + minutes / 60 + "時間";
		}
		return "あと" + minutes / 1440 + "日";
	}

	public static float CalcTerm(ResourceHash term_vals, string key, float val, float max)
	{
		// Without a rule for key, the value passes through unchanged.
		if (term_vals == null || !term_vals.ContainsKey(key))
		{
			return val;
		}
		int term_val = term_vals.Int(key);
		if (term_vals[key + "_unit"] == "%")
		{
			// A percent rule replaces val with a share of max plus one, truncated: max 200 at 50
			// gives (int)(100 + 1) = 101. Otherwise the term value is added to val.
			float rate = (float)term_val * 0.01f;
			return (float)((int)(max * rate + 1f));
		}
		return val + (float)term_val;
	}

	public static int CalcTerm(ResourceHash term_vals, string key, int val, int max)
	{
		// The float result is rounded up.
		return Mathf.CeilToInt(ServerData.CalcTerm(term_vals, key, (float)val, (float)max));
	}

	public static object TermFile(Uri uri, ref string fragment)
	{
		// The lookup key is the URI path, so 'serverdata:rewards.txt' reads the saved term file
		// 'rewards.txt'.
		string absolutePath = uri.AbsolutePath;
		object cached = SavePath.DeSerialize(absolutePath, SERVER_TERMS_PATH);
		if (cached == null)
		{
			return null;
		}
		// Image files are stored as bytes and decoded into a texture; anything else is returned as
		// stored.
		switch (Path.GetExtension(absolutePath).ToLower())
		{
			case ".jpg":
			case ".jpeg":
			case ".png":
			{
				return ServerData.Bytes2Texture((byte[])cached);
			}
		}
		return cached;
	}

	public static Texture2D Bytes2Texture(byte[] bufs)
	{
		// LoadImage replaces the 16x16 size with the image's own dimensions.
		Texture2D texture2D = new Texture2D(16, 16, TextureFormat.ARGB32, false);
		texture2D.LoadImage(bufs);
		texture2D.mipMapBias = -1f;
		return texture2D;
	}

	public static object LoadFlag(string filename)
	{
		// Flags live in their own store, which Reset leaves alone and only ResetFlags clears.
		return SavePath.DeSerialize(filename, "serverflags");
	}

	public static bool SaveFlag(string filename, object obj)
	{
		return SavePath.Serialize(filename, obj, "serverflags");
	}

	public static void ResetFlags()
	{
		SavePath.Clear("serverflags");
	}
}
