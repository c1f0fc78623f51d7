using UnityEngine;

namespace XmlLayout {
	/// <summary>
	/// A number with no unit, in m or in % (kept as a fraction). Unset is null, which the bool
	/// conversion of StyleValue reads as false.
	/// </summary>
	public class StyleValuePer : StyleValue {
		public StyleValuePer Copy() {
			return new StyleValuePer { fval = fval, unit = unit };
		}
	}
}
