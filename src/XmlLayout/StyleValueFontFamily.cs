/*
 * Holds a font name for layout styles after passing it through Styles.ToLowerValue, and compares
 * by that name.
 */
using UnityEngine;

namespace XmlLayout {
	public class StyleValueFontFamily : StyleValue {
		string font_name;
		
		/// <summary>
		/// Returns a new instance for every input string.
		/// </summary>
		public static StyleValueFontFamily Parse(string val) {
			val = Styles.ToLowerValue(val);
			return new StyleValueFontFamily { font_name = val };
		}
		
		public override string ToString() {
			return font_name;
		}
		
		public static implicit operator string(StyleValueFontFamily sval) {
			return sval? sval.ToString() : null;
		}
		
		public static implicit operator StyleValueFontFamily(string val) {
			return Parse(val);
		}
	}
}
