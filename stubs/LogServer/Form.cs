// Part of the stand-in for the app's log server: the form fields of a POST body
// (application/x-www-form-urlencoded, as WWWForm.data). Nested values arrive with bracketed keys:
// logs[0][type], logs[0][vals][reason], files[0].
using System;
using System.Collections.Generic;

public class Form
{
	readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

	public Form(string body)
	{
		foreach (string pair in body.Split('&')) {
			if (pair.Length == 0)
				continue;
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq);
			string val = eq < 0 ? string.Empty : pair.Substring(eq + 1);
			fields.Add(new KeyValuePair<string, string>(Decode(key), Decode(val)));
		}
	}

	static string Decode(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	/// <summary>
	/// The first value of the key, or null when it was not sent.
	/// </summary>
	public string Get(string key)
	{
		foreach (KeyValuePair<string, string> kvp in fields) {
			if (kvp.Key == key)
				return kvp.Value;
		}
		return null;
	}

	/// <summary>
	/// The values of name and of name[…], in the order sent.
	/// </summary>
	public List<string> Values(string name)
	{
		List<string> vals = new List<string>();
		foreach (KeyValuePair<string, string> kvp in fields) {
			if (kvp.Key == name || kvp.Key.StartsWith(name + "[", StringComparison.Ordinal))
				vals.Add(kvp.Value);
		}
		return vals;
	}

	/// <summary>
	/// The entries of a list sent as name[i][key]…: one group per index, in the order sent, each
	/// holding its fields with the name[i] part taken off (name[0][vals][reason] gives
	/// vals[reason]). A plain name=value is a group of its own with an empty key.
	/// </summary>
	public List<List<KeyValuePair<string, string>>> Groups(string name)
	{
		List<List<KeyValuePair<string, string>>> groups = new List<List<KeyValuePair<string, string>>>();
		Dictionary<string, List<KeyValuePair<string, string>>> by_index = new Dictionary<string, List<KeyValuePair<string, string>>>();
		foreach (KeyValuePair<string, string> kvp in fields) {
			if (kvp.Key == name) {
				List<KeyValuePair<string, string>> single = new List<KeyValuePair<string, string>>();
				single.Add(new KeyValuePair<string, string>(string.Empty, kvp.Value));
				groups.Add(single);
				continue;
			}
			if (!kvp.Key.StartsWith(name + "[", StringComparison.Ordinal))
				continue;
			int close = kvp.Key.IndexOf(']', name.Length + 1);
			if (close < 0)
				continue;
			string index = kvp.Key.Substring(name.Length + 1, close - name.Length - 1);
			string rest = kvp.Key.Substring(close + 1);
			if (rest.StartsWith("[", StringComparison.Ordinal) && rest.IndexOf(']') > 0) {
				int c = rest.IndexOf(']');
				rest = rest.Substring(1, c - 1) + rest.Substring(c + 1);
			}
			List<KeyValuePair<string, string>> group;
			if (!by_index.TryGetValue(index, out group)) {
				group = new List<KeyValuePair<string, string>>();
				by_index[index] = group;
				groups.Add(group);
			}
			group.Add(new KeyValuePair<string, string>(rest, kvp.Value));
		}
		return groups;
	}
}
