/*
 * Looks up UI text by id in the uistrings resource, which is loaded once on first use. It tracks
 * whether a text has changed by saving an MD5 hex digest of it through SavePath under the uistring
 * directory. CheckHash compares the saved digest with one computed from the current text.
 */
using UnityEngine;

public class UIString
{
	public UIString()
	{
	}

	static ResourceStrings _resources = null;

	public static string Get(string key)
	{
		foreach (var hash in resources) {
			// A linear scan returns the first matching row, and an unknown id gives null.
			if (hash["id"] == key) {
				return hash["name"];
			}
		}
		return null;
	}

	static ResourceStrings resources {
		get {
			if (_resources == null) {
				_resources = StepDirector.LoadResourceStrings("uistrings");
			}
			return _resources;
		}
	}

	public static string MakeHash(string str)
	{
		if (string.IsNullOrEmpty(str)) {
			return null;
		}
		var bytes = System.Text.Encoding.UTF8.GetBytes(str);
		var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		var hashbytes = md5.ComputeHash(bytes);
		
		var builder = new System.Text.StringBuilder();
		// Each byte becomes two lowercase hex digits, giving 32 characters for the 16-byte digest.
		foreach (byte b in hashbytes) builder.Append(b.ToString("x2"));
		
		return builder.ToString();
	}

	public static string GetHash(string key)
	{
		string str = Get(key);
		return MakeHash(str);
	}

	public static bool CheckHash(string key)
	{
		string load = LoadHash(key);
		string check = GetHash(key);

		// A key with no text always passes, and otherwise a saved digest must exist and match.
		if (string.IsNullOrEmpty(check)) {
			return true;
		}

		return load != null && load == check;
	}

	public static bool SaveHash(string key)
	{
		string hash = GetHash(key);
		return SaveHash(key, hash, "uistring");
	}

	public static bool SaveHash(string key, string hash, string dir)
	{
		return SavePath.Serialize(key, hash, dir);
	}

	public static string LoadHash(string key)
	{
		return LoadHash(key, "uistring");
	}

	public static string LoadHash(string key, string dir)
	{
		return (string) SavePath.DeSerialize(key, dir);
	}
}
