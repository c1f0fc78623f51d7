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
	/// Queue of server files to download into the Imgs cache.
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
			// Files already queued or already cached are not requested again.
			if (this.Contains(file) || ServerData.IndividualFiles.Get(file) != null)
			{
				return;
			}
			base.Add(file);
		}

		public static object Get(string file)
		{
			// Escaped the same way as the src names saved in Load, so lookups find them.
			file = Uri.EscapeDataString(file);
			object result = SavePath.DeSerialize(file, "Imgs");
			return result;
		}

		public GLog.Values Load(ServerData.IndividualFiles.LoadedFunc func)
		{
			// With nothing to fetch, the callback gets success at once and no request is sent.
			if (base.Count == 0)
			{
				if (func != null)
				{
					func(true);
				}
				return null;
			}
			this.values = GLog.Values.Hash(new object[]
			{
				"files",
				this
			});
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
				new RunThread(delegate
				{
					foreach (XmlElement xmlElement in doc.GetElementsByTagName("file"))
					{
						string innerText = xmlElement.InnerText;
						string attribute = xmlElement.GetAttribute("src");
						attribute = Uri.EscapeDataString(attribute);
						string attribute2 = xmlElement.GetAttribute("type");
						// base64 entries are stored as bytes, all others as text.
						if (attribute2 == "base64")
						{
							byte[] bufs = Convert.FromBase64String(innerText);
							SavePath.Serialize(attribute, bufs, "Imgs");
						}
						else
						{
							SavePath.Serialize(attribute, innerText, "Imgs");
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

	/// <summary>
	/// Display labels for stat keys; TermText shows only keys listed here.
	/// </summary>
	static ServerData()
	{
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
		// Clearing the cache also removes last_modified, so the next LoadTerm asks without it.
		SavePath.Clear("serverterms");
		ServerData.term_values = null;
		ServerData.term_resource_datas = null;
	}

	public static void LoadTerm()
	{
		// last_modified and last_version are sent when known, so the request tells the server what
		// the cache already holds.
		GLog.Values values = GLog.Values.Hash(new object[0]);
		object obj = SavePath.DeSerialize("last_modified", "serverterms");
		if (obj != null)
		{
			values.Add("last_modified", obj);
		}
		obj = SavePath.DeSerialize("last_version", "serverterms");
		if (obj != null)
		{
			values.Add("last_version", obj);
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
		DateTime dateTime = DateTime.Parse("2000/01/01");
		bool flag = false;
		foreach (XmlElement xmlElement in doc.GetElementsByTagName("file"))
		{
			string src = xmlElement.GetAttribute("src");
			// Names that are rooted, hold invalid path characters or have a ".." part are skipped,
			// so writes stay inside the serverterms folder.
			if (!ServerData.IsRelativeTermName(src))
			{
				continue;
			}
			string innerText = xmlElement.InnerText;
			string attribute = xmlElement.GetAttribute("type");
			if (attribute == "base64")
			{
				byte[] bufs = Convert.FromBase64String(innerText);
				SavePath.Serialize(src, bufs, "serverterms");
			}
			else
			{
				SavePath.Serialize(src, innerText, "serverterms");
			}
			string attribute2 = xmlElement.GetAttribute("utc");
			DateTime dateTime2 = DateTime.Parse(attribute2);
			// Keeps the newest utc among the accepted files as last_modified.
			if (dateTime.Ticks < dateTime2.Ticks)
			{
				dateTime = dateTime2;
			}
			flag = true;
		}
		// The markers are only updated when at least one file was written.
		if (flag)
		{
			SavePath.Serialize("last_modified", dateTime, "serverterms");
			SavePath.Serialize("last_version", MobileBundleVersion.GetAppVersion(), "serverterms");
		}
		// Drops and rebuilds the adventure rule cache from the files just saved.
		ServerData.term_resource_datas = null;
		string bufs2 = (string)SavePath.DeSerialize("term_adventures.txt", "serverterms");
		if (bufs2 != null)
		{
			ServerData.term_resource_datas = ResourceStrings.Parse(bufs2);
		}
	}

	private static bool IsRelativeTermName(string name)
	{
		if (name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(name))
		{
			return false;
		}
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
		List<string> list = new List<string>();
		string bufs = (string)SavePath.DeSerialize("infos.txt", "serverterms");
		if (bufs != null)
		{
			ResourceStrings resourceStrings = ResourceStrings.Parse(bufs);
			foreach (ResourceHash resourceHash in resourceStrings)
			{
				// Only notes whose calc rule is true right now are listed.
				if (ServerData.CheckTerm(resourceHash["calc"]))
				{
					list.Add(resourceHash["note"]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Collects rules for a group. A row with category or adventure 0 applies to all. Asking with
	/// category 0 takes only rows with category 0, and adventure is then not checked. Returns null
	/// when nothing matches.
	/// </summary>
	public static ResourceHash CheckAdventure(int group_no, int category_no, int adventure_no)
	{
		if (ServerData.term_resource_datas == null)
		{
			string bufs = (string)SavePath.DeSerialize("term_adventures.txt", "serverterms");
			if (bufs != null)
			{
				ServerData.term_resource_datas = ResourceStrings.Parse(bufs);
			}
		}
		if (ServerData.term_resource_datas == null)
		{
			return null;
		}
		List<ResourceHash> list = new List<ResourceHash>();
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
					int num = resourceHash.Int("category");
					if (num != category_no && num != 0)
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
						int num2 = resourceHash.Int("adventure");
						if (num2 != adventure_no && num2 != 0)
						{
							continue;
						}
					}
				}
				list.Add(resourceHash);
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		ResourceHash resourceHash2 = ServerData.CalcTerm(list);
		return resourceHash2;
	}

	public static bool CheckTerm(string calc)
	{
		ServerParser serverParser = new ServerParser();
		serverParser.ResetTimeEnd();
		bool result = serverParser.Check(calc);
		return result;
	}

	/// <summary>
	/// Merges the vals of every rule true now. TIME_LIMIT holds the earliest end found. A key set
	/// by an earlier rule is replaced only when this rule reads no time, is the first with an end,
	/// or ends sooner than TIME_LIMIT.
	/// </summary>
	public static ResourceHash CalcTerm(List<ResourceHash> selects)
	{
		ServerParser serverParser = new ServerParser();
		ResourceHash resourceHash = new ResourceHash();
		foreach (ResourceHash resourceHash2 in selects)
		{
			serverParser.ResetTimeEnd();
			bool flag = serverParser.Check(resourceHash2["calc"]);
			if (flag)
			{
				bool flag2 = false;
				DateTime t = serverParser.SecondToEnd();
				if (t == ServerParser.c_dt)
				{
					flag2 = true;
				}
				else
				{
					string text;
					if (resourceHash.TryGetValue("TIME_LIMIT", out text))
					{
						if (t < DateTime.Parse(text))
						{
							resourceHash["TIME_LIMIT"] = t.ToString();
							flag2 = true;
						}
					}
					else
					{
						resourceHash["TIME_LIMIT"] = t.ToString();
						flag2 = true;
					}
				}
				foreach (KeyValuePair<string, string> keyValuePair in resourceHash2.Hash("vals"))
				{
					if (resourceHash.ContainsKey(keyValuePair.Key))
					{
						if (flag2)
						{
							resourceHash[keyValuePair.Key] = keyValuePair.Value;
						}
					}
					else
					{
						resourceHash[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}
		}
		return resourceHash;
	}

	/// <summary>
	/// Percent values are relative to 100: 120 shows "+20%", 80 shows "-20%", and 100 is left out.
	/// Other values show with a sign, and 0 is left out. Keys without a label, such as *_unit and
	/// TIME_LIMIT, are skipped.
	/// </summary>
	public static string TermText(ResourceHash term)
	{
		if (term == null)
		{
			return string.Empty;
		}
		StringBuilder stringBuilder = new StringBuilder();
		foreach (KeyValuePair<string, string> keyValuePair in term)
		{
			string key;
			if (ServerData.term_texts.TryGetValue(keyValuePair.Key, out key))
			{
				if (term[keyValuePair.Key + "_unit"] == "%")
				{
					int num = int.Parse(keyValuePair.Value);
					if (num == 100)
					{
						continue;
					}
					if (stringBuilder.Length != 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(key);
					stringBuilder.Append(":");
					if (100 < num)
					{
						stringBuilder.Append("+");
						stringBuilder.Append(num - 100);
						stringBuilder.Append("%");
					}
					else
					{
						stringBuilder.Append("-");
						stringBuilder.Append(100 - num);
						stringBuilder.Append("%");
					}
				}
				else
				{
					int num2 = int.Parse(keyValuePair.Value);
					if (num2 == 0)
					{
						continue;
					}
					if (stringBuilder.Length != 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(key);
					stringBuilder.Append(":");
					if (0 < num2)
					{
						stringBuilder.Append("+");
						stringBuilder.Append(num2);
					}
					else
					{
						stringBuilder.Append("-");
						stringBuilder.Append(-num2);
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
		// Whole minutes left, truncated: 90 gives 1 hour, 3000 gives 2 days.
		int num = (int)(DateTime.Parse(term_time) - DateTime.Now).TotalMinutes;
		if (num < 1)
		{
			return "終わりそう";
		}
		if (num < 60)
		{
			return "あと" + num + "分";
		}
		if (num < 1440)
		{
			return "あと" + num / 60 + "時間";
		}
		return "あと" + num / 1440 + "日";
	}

	public static float CalcTerm(ResourceHash term_vals, string key, float val, float max)
	{
		if (term_vals == null || !term_vals.ContainsKey(key))
		{
			return val;
		}
		int num = term_vals.Int(key);
		// A percent value scales max and ignores val: max 200 at 50 gives 101. Other values are
		// added to val.
		if (term_vals[key + "_unit"] == "%")
		{
			float num2 = (float)num * 0.01f;
			return (float)((int)((float)max * num2 + 1f));
		}
		return val + (float)num;
	}

	public static int CalcTerm(ResourceHash term_vals, string key, int val, int max)
	{
		// Rounds the float result up.
		return Mathf.CeilToInt(ServerData.CalcTerm(term_vals, key, (float)val, (float)max));
	}

	public static object TermFile(Uri uri, ref string fragment)
	{
		// The Uri path is the cache key in serverterms; returns null when not cached.
		string absolutePath = uri.AbsolutePath;
		object obj = SavePath.DeSerialize(absolutePath, "serverterms");
		if (obj == null)
		{
			return null;
		}
		string extension = Path.GetExtension(absolutePath);
		string text = extension.ToLower();
		switch (text)
		{
			// Image files are decoded to a texture; other types return the stored object.
			case ".jpg":
			case ".jpeg":
			case ".png":
			{
				Texture2D result = ServerData.Bytes2Texture((byte[])obj);
				return result;
			}
		}
		return obj;
	}

	public static Texture2D Bytes2Texture(byte[] bufs)
	{
		// LoadImage replaces the 16x16 size with the image's own.
		Texture2D texture2D = new Texture2D(16, 16, TextureFormat.ARGB32, false);
		texture2D.LoadImage(bufs);
		texture2D.mipMapBias = -1f;
		return texture2D;
	}

	public static object LoadFlag(string filename)
	{
		// Flags sit in their own folder, so Reset leaves them and only ResetFlags clears them.
		object result = SavePath.DeSerialize(filename, "serverflags");
		return result;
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
