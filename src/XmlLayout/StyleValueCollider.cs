/*
 * Holds a collider kind parsed from the keywords mesh or box and converts it to and from strings
 * and the Collider enum.
 */
using UnityEngine;

namespace XmlLayout {
	public class StyleValueCollider : StyleValue {
		public enum Collider {
			None,
			Mesh,
			Box
		}
		public Collider collider;
		
		/// <summary>
		/// Matching is exact and case-sensitive; any other string, including null, gives null.
		/// </summary>
		public static StyleValueCollider Parse(string val) {
			Collider collider = Collider.None;
			switch(val) {
			case "mesh":
				collider = Collider.Mesh;
				break;
			case "box":
				collider = Collider.Box;
				break;
			}
			
			if(collider!=Collider.None) {
				return new StyleValueCollider { collider = collider };
			}
			
			return null;
		}
		
		/// <summary>
		/// Wraps any enum value, None included, which then prints as an empty string.
		/// </summary>
		public static StyleValueCollider Parse(Collider val) {
			return new StyleValueCollider { collider = val };
		}
		
		public override string ToString() {
			switch(collider) {
			case Collider.Mesh:
				return "mesh";
			case Collider.Box:
				return "box";
			default:
				return string.Empty;
			}
		}
		
		public static implicit operator string(StyleValueCollider sval) {
			return sval? sval.ToString() : null;
		}
		
		public static implicit operator StyleValueCollider(string val) {
			return Parse(val);
		}

		public static implicit operator StyleValueCollider(Collider val) {
			return Parse(val);
		}
		
		/// <summary>
		/// A null value reads as None.
		/// </summary>
		public static implicit operator Collider(StyleValueCollider sval) {
			return sval? sval.collider : Collider.None;
		}
	}
}
