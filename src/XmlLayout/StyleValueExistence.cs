/*
 * Holds an exist or nil keyword for layout styles, converting to and from strings and the
 * Existence enum.
 */
using UnityEngine;

namespace XmlLayout {
	public class StyleValueExistence : StyleValue {
		public enum Existence {
			None,
			Exist,
			Nil
		}

		/// <summary>
		/// New instances default to Exist.
		/// </summary>
		public Existence existance = Existence.Exist;

		/// <summary>
		/// Exact, case-sensitive match; other strings give null.
		/// </summary>
		public static StyleValueExistence Parse(string val) {
			Existence existance = Existence.None;
			switch(val) {
			case "exist":
				existance = Existence.Exist;
				break;
			case "nil":
				existance = Existence.Nil;
				break;
			}

			if(existance!=Existence.None) {
				return new StyleValueExistence { existance = existance };
			}

			return null;
		}

		/// <summary>
		/// Anything but Nil prints exist, including the None value.
		/// </summary>
		public override string ToString() {
			if(existance==Existence.Nil) {
				return "nil";
			} else {
				return "exist";
			}
		}

		public static implicit operator string(StyleValueExistence sval) {
			return sval? sval.ToString() : null;
		}

		public static implicit operator StyleValueExistence(string val) {
			return Parse(val);
		}

		/// <summary>
		/// A null value reads as None.
		/// </summary>
		public static implicit operator Existence(StyleValueExistence sval) {
			return sval? sval.existance : Existence.None;
		}
	}
}
