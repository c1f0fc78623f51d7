/*
 * Parses and holds numeric layout style values with an optional unit (none, px, m or %), resolves
 * them against an ancestor size and a zoom, and compares them by runtime type and printed text.
 * Null doubles as false through the bool conversion, which the keyword subclasses also use in
 * their own conversions.
 */
using UnityEngine;
using System;
using System.Text;

namespace XmlLayout {
	public class StyleValue {
		public enum Unit {
			None,
			Px,
			M,
			Per
		}
		public Unit unit;
		public float fval;
		
		/// <summary>
		/// Accepts unitless, m and % values; px and unparsable text give null.
		/// </summary>
		public static StyleValuePer Parse(string val) {
			float fval;
			Unit unit;
			if(ParseUnit(val, out fval, out unit)) {
				switch(unit) {
				case Unit.None:
				case Unit.M:
				case Unit.Per:
					return new StyleValuePer { fval = fval, unit = unit };
				}
			}
			
			return null;
		}
		
		public virtual float Get(float ancestor_val) {
			switch(unit) {
			case Unit.Per:
				return fval * ancestor_val;
			default:
				return fval;
			}
		}
		
		/// <summary>
		/// Percent scales the ancestor value and ignores zoom; all other units scale by zoom, so
		/// 50% of 200 is 100 while 3m at zoom 2 is 6.
		/// </summary>
		public virtual float Get(float ancestor_val, float zoom) {
			switch(unit) {
			case Unit.M:
				return fval * zoom;
			case Unit.Per:
				return fval * ancestor_val;
			default:
				return fval * zoom;
			}
		}
		
		/// <summary>
		/// Splits val into number and unit characters: "12px" gives 12 and Px, "10%" gives 0.1 and
		/// Per, and unit text such as "pm" leaves None.
		/// </summary>
		public static bool ParseUnit(string val, out float fval, out Unit unit) {
			fval = 0f;
			unit = Unit.None;
			
			if(val==null) return false;
			
			bool parse_flag = false;
			bool unit_flag = false;
			
			StringBuilder fsb = new StringBuilder();
			StringBuilder usb = new StringBuilder();
			for(int i=0; i<val.Length; i++) {
				char c = val[i];
				// After the first unit character only unit characters are collected. Before it,
				// characters outside this set, such as spaces or '+', are dropped.
				if(!unit_flag || "mpx%".IndexOf(c) >= 0) {
					switch(c) {
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
					case '.':
					case '-':
					case 'E':
						fsb.Append(c);
						parse_flag = true;
						break;
					case 'm':
					case 'p':
					case '%':
					case 'x':
						usb.Append(c);
						unit_flag = true;
						break;
					}
				}
			}

			// A number starting with 'E' is refused; fsb is non-empty whenever parse_flag is set.
			if(parse_flag && fsb[0]!='E') {
				try {
					fval = float.Parse(fsb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
				} catch {
					Debug.Log(val+", "+fsb);
				}
				if(unit_flag) {
					switch(usb.ToString()) {
					case "m":
						unit = Unit.M;
						break;
					case "%":
						unit = Unit.Per;
						fval *= 0.01f;
						break;
					case "px":
						unit = Unit.Px;
						break;
					}
				}
				return true;
			}
			return false;
		}
		
		public static string UnitString(Unit unit) {
			switch(unit) {
			case Unit.M:
				return "m";
			case Unit.Px:
				return "px";
			case Unit.Per:
				return "%";
			default:
				return string.Empty;
			}
		}
		
		public override string ToString() {
			float fv = fval;
			switch(unit) {
			case Unit.Per:
				fv *=100f;
				break;
			}
			
			return fv + UnitString(unit);
		}
		
		public override bool Equals(object obj) {
			return base.Equals (obj);
		}
		
		public override int GetHashCode() {
			return base.GetHashCode ();
		}
		
		/// <summary>
		/// Lets a possibly null value be used as a condition, as the string conversions do.
		/// </summary>
		public static implicit operator bool(StyleValue sval) {
			return sval!=null;
		}
		
		public static implicit operator string(StyleValue sval) {
			return sval? sval.ToString() : null;
		}
		
		public static implicit operator StyleValue(string val) {
			return Parse(val);
		}
		
		public static bool operator !=(StyleValue sval1, StyleValue sval2) {
			return !(sval1==sval2);
		}
		
		/// <summary>
		/// Casting to object keeps these null checks from calling this operator again; a percent
		/// and a unitless value differ by their printed unit suffix.
		/// </summary>
		public static bool operator ==(StyleValue sval1, StyleValue sval2) {
			if(ReferenceEquals(sval1, sval2)) return true;
			if((object)sval1==null && (object)sval2==null) return true;
			if((object)sval1==null || (object)sval2==null) return false;
			if(sval1.GetType()!=sval2.GetType()) return false;
			return sval1.ToString()==sval2.ToString();
		}
	}
}
