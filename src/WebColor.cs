using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A colour written as in web pages and rich text: #rgb, #rrggbb, #rrggbbaa or a colour name. The
/// default value, and any text that is no colour, is unset and reads as false.
/// </summary>
public struct WebColor {
	Color32 color;
	bool set;

	static readonly Dictionary<string, string> names = new Dictionary<string, string> {
		{ "aqua", "#00ffff" }, { "black", "#000000" }, { "blue", "#0000ff" }, { "brown", "#a52a2a" },
		{ "cyan", "#00ffff" }, { "darkblue", "#0000a0" }, { "fuchsia", "#ff00ff" }, { "green", "#008000" },
		{ "grey", "#808080" }, { "lightblue", "#add8e6" }, { "lime", "#00ff00" }, { "magenta", "#ff00ff" },
		{ "maroon", "#800000" }, { "navy", "#000080" }, { "olive", "#808000" }, { "orange", "#ffa500" },
		{ "purple", "#800080" }, { "red", "#ff0000" }, { "silver", "#c0c0c0" }, { "teal", "#008080" },
		{ "white", "#ffffff" }, { "yellow", "#ffff00" }
	};

	public static WebColor Parse(string val) {
		var wc = new WebColor();
		string hex;
		if(names.TryGetValue(val.ToLower(), out hex)) {
			val = hex;
		}
		if(val.Length < 4 || val[0] != '#') {
			return wc;
		}
		var digits = val.Substring(1);
		if(digits.Length == 3) {
			// #f80 is #ff8800.
			digits = new string(new char[] { digits[0], digits[0], digits[1], digits[1], digits[2], digits[2] });
		}
		if(digits.Length == 6) {
			digits += "ff";
		}
		uint rgba;
		if(digits.Length != 8 || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out rgba)) {
			return wc;
		}
		wc.color = new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
		wc.set = true;
		return wc;
	}

	public static implicit operator bool(WebColor wc) {
		return wc.set;
	}

	public static explicit operator Color32(WebColor wc) {
		return wc.color;
	}
}
