using System;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   A string builder for file names: append, last index of a char, drop a prefix, replace.
	/// </summary>
	internal sealed class StringBuilderWrapper {
		private StringBuilder text = new StringBuilder();

		public void Append(string value) {
			text.Append(value);
		}

		public int LastIndexOf(char value) {
			// Searches the whole current text; -1 when the char is absent.
			return text.ToString().LastIndexOf(value);
		}

		public void RemoveFirst(int count) {
			// count above the current length makes StringBuilder.Remove throw.
			text.Remove(0, count);
		}

		public void Replace(string oldValue, string newValue) {
			text.Replace(oldValue, newValue);
		}

		public string GetText() {
			return text.ToString();
		}
	}
}
