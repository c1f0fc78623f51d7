/*
 * Holds a relative or absolute positioning keyword, converting to and from strings and the
 * Position enum.
 */
using UnityEngine;

namespace XmlLayout {
	public class StyleValuePosition : StyleValue {
		public enum Position {
			None,
			Relative,
			Absolute
		}
		/// <summary>
		/// Defaults to Relative for instances created without Parse.
		/// </summary>
		public Position position = Position.Relative;
		
		public static StyleValuePosition Parse(string val) {
			Position position = Position.None;
			// Exact, case-sensitive match; other strings, null included, give null.
			switch(val) {
			case "relative":
				position = Position.Relative;
				break;
			case "absolute":
				position = Position.Absolute;
				break;
			}
			
			if(position!=Position.None) {
				return new StyleValuePosition { position = position };
			}
			
			return null;
		}
		
		/// <summary>
		/// Anything but Absolute, None included, prints relative.
		/// </summary>
		public override string ToString() {
			switch(position) {
			case Position.Absolute:
				return "absolute";
			default:
				return "relative";
			}
		}
		
		public static implicit operator string(StyleValuePosition sval) {
			return sval? sval.ToString() : null;
		}
		
		public static implicit operator StyleValuePosition(string val) {
			return Parse(val);
		}
		
		/// <summary>
		/// A null value reads as None.
		/// </summary>
		public static implicit operator Position(StyleValuePosition sval) {
			return sval? sval.position : Position.None;
		}
	}
}
