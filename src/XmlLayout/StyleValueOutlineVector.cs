/*
 * Holds a Word outline position parsed from keywords such as right-bottom or all8, and converts it
 * back to the same keywords and to Word.OutlinePosition.
 */
using UnityEngine;
using System;

namespace XmlLayout {
	public class StyleValueOutlineVector : StyleValue {
		public Word.OutlinePosition position;

		/// <summary>
		/// Matching is case-insensitive, so Right-Top works; val must not be null because ToLower
		/// is called on it.
		/// </summary>
		public static StyleValueOutlineVector Parse(string val) {
			Word.OutlinePosition position = Word.OutlinePosition.None;
			switch(val.ToLower()) {
			case "right":
				position = Word.OutlinePosition.Right;
				break;
			case "right-bottom":
				position = Word.OutlinePosition.RightBottom;
				break;
			case "bottom":
				position = Word.OutlinePosition.Bottom;
				break;
			case "left-bottom":
				position = Word.OutlinePosition.LeftBottom;
				break;
			case "left":
				position = Word.OutlinePosition.Left;
				break;
			case "left-top":
				position = Word.OutlinePosition.LeftTop;
				break;
			case "top":
				position = Word.OutlinePosition.Top;
				break;
			case "right-top":
				position = Word.OutlinePosition.RightTop;
				break;
			case "all4":
				position = Word.OutlinePosition.All4;
				break;
			case "all8":
				position = Word.OutlinePosition.All8;
				break;
			}

			// Unknown keywords give null rather than a value holding None.
			if(position!=Word.OutlinePosition.None) {
				return new StyleValueOutlineVector { position = position };
			}
			
			return null;
		}

		/// <summary>
		/// Prints the lowercase keyword that Parse accepts, so parsing the text gives an equal
		/// value; any other position prints none, which Parse rejects.
		/// </summary>
		public override string ToString() {
			switch(position) {
			case Word.OutlinePosition.Right:
				return "right";
			case Word.OutlinePosition.RightBottom:
				return "right-bottom";
			case Word.OutlinePosition.Bottom:
				return "bottom";
			case Word.OutlinePosition.LeftBottom:
				return "left-bottom";
			case Word.OutlinePosition.Left:
				return "left";
			case Word.OutlinePosition.LeftTop:
				return "left-top";
			case Word.OutlinePosition.Top:
				return "top";
			case Word.OutlinePosition.RightTop:
				return "right-top";
			case Word.OutlinePosition.All4:
				return "all4";
			case Word.OutlinePosition.All8:
				return "all8";
			default:
				return "none";
			}
		}
		
		/// <summary>
		/// A null value converts to a null string.
		/// </summary>
		public static implicit operator string(StyleValueOutlineVector sval) {
			return sval? sval.ToString() : null;
		}

		public static implicit operator StyleValueOutlineVector(string val) {
			return Parse(val);
		}
		
		/// <summary>
		/// A null value reads as None.
		/// </summary>
		public static implicit operator Word.OutlinePosition(StyleValueOutlineVector sval) {
			return sval? sval.position : Word.OutlinePosition.None;
		}
	}
}
