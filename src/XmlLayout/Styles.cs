namespace XmlLayout {
	public static class Styles {
		/// <summary>
		/// A style value as written, without surrounding blanks and in lower case.
		/// </summary>
		public static string ToLowerValue(string val) {
			return val == null ? null : val.Trim().ToLowerInvariant();
		}
	}
}
