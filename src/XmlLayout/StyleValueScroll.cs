/*
 * Holds a fix or reverse scroll keyword, converting to and from strings and the Scroll enum.
 */
using UnityEngine;

namespace XmlLayout {
	public class StyleValueScroll : StyleValue {
		public enum Scroll {
			None,
			Fix,
			Reverse
		}
		public Scroll scroll;
		
		public static StyleValueScroll Parse(string val) {
			Scroll scroll = Scroll.None;
			// Exact, case-sensitive match; other strings, null included, give null.
			switch(val) {
			case "fix":
				scroll = Scroll.Fix;
				break;
			case "reverse":
				scroll = Scroll.Reverse;
				break;
			}
			
			if(scroll!=Scroll.None) {
				return new StyleValueScroll { scroll = scroll };
			}
			
			return null;
		}
		
		/// <summary>
		/// None prints none, which Parse does not accept back.
		/// </summary>
		public override string ToString() {
			switch(scroll) {
			case Scroll.Fix:
				return "fix";
			case Scroll.Reverse:
				return "reverse";
			default:
				return "none";
			}
		}
		
		public static implicit operator string(StyleValueScroll sval) {
			return sval? sval.ToString() : null;
		}
		
		public static implicit operator StyleValueScroll(string val) {
			return Parse(val);
		}
		
		/// <summary>
		/// A null value reads as None.
		/// </summary>
		public static implicit operator Scroll(StyleValueScroll sval) {
			return sval? sval.scroll : Scroll.None;
		}
	}
}
