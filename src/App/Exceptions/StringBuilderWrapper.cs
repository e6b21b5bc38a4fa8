using System;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   A string builder for file names: append, last index of a char, drop a prefix, replace.
	/// </summary>
	internal sealed class StringBuilderWrapper {
		private StringBuilder text = new StringBuilder();

		public void L(string value) {
			text.Append(value);
		}

		public int W(char value) {
			return text.ToString().LastIndexOf(value);
		}

		public void b(int count) {
			text.Remove(0, count);
		}

		public void N(string oldValue, string newValue) {
			text.Replace(oldValue, newValue);
		}

		public string N() {
			return text.ToString();
		}
	}
}
