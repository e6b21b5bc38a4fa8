using System;

namespace App.Exceptions {
	/// <summary>
	///   Splits a line at a separator, keeping empty fields (NNTP overview lines are tab-separated).
	/// </summary>
	internal sealed class FieldTokenizer {
		private string text;
		private string separator;
		private int position = 0;

		internal FieldTokenizer(string text, string separator) {
			this.text = (text == null) ? "" : text;
			this.separator = separator;
		}

		/// <summary>
		///   The next field; "" after the last.
		/// </summary>
		public string Next() {
			if (position > text.Length) return "";
			int end = text.IndexOf(separator, position, StringComparison.Ordinal);
			if (end < 0) end = text.Length;
			string field = text.Substring(position, end - position);
			position = end + separator.Length;
			return field;
		}

		/// <summary>
		///   The text after the fields read so far.
		/// </summary>
		public string Rest() {
			return (position > text.Length) ? "" : text.Substring(position);
		}
	}
}
