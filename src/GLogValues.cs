using System.Collections;
using UnityEngine;

public partial class GLog
{
	public partial class Values
	{
		/// <summary>
		/// Flattens values into form fields named as the server reads them: a nested Values or
		/// list gives "name[key]" or "name[index]", e.g. logs[0][vals][reason].
		/// </summary>
		static void ChangeKeys(object obj, WWWForm wf, string name)
		{
			if (obj is Values) {
				foreach (var kvp in (Values)obj) {
					ChangeKeys (kvp.Value, wf, name == null ? kvp.Key.ToString () : name + "[" + kvp.Key + "]");
				}
			} else if (obj is IEnumerable && !(obj is string)) {
				int i = 0;
				foreach (object o in (IEnumerable)obj) {
					ChangeKeys (o, wf, name + "[" + i++ + "]");
				}
			} else if (name != null) {
				wf.AddField (name, obj == null ? string.Empty : obj.ToString ());
			}
		}
	}
}
