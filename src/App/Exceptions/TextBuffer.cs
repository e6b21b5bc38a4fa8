using System;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   A string builder.
	/// </summary>
	internal sealed class TextBuffer {
		private StringBuilder text;

		internal TextBuffer() {
			text = new StringBuilder();
		}

		internal TextBuffer(string initial) {
			text = new StringBuilder(initial);
		}

		public TextBuffer Append(string value) {
			text.Append(value);
			return this;
		}

		public TextBuffer Append(char value) {
			text.Append(value);
			return this;
		}

		/// <summary>
		/// Null appends nothing. Other objects append their ToString().
		/// </summary>
		public TextBuffer Append(object value) {
			text.Append(value);
			return this;
		}

		public void AppendChars(char[] buffer, int offset, int count) {
			text.Append(buffer, offset, count);
		}

		public string GetText() {
			return text.ToString();
		}

		public int GetLength() {
			return text.Length;
		}

		/// <summary>
		/// A shorter length truncates. A longer one pads with '\0' characters.
		/// </summary>
		public void SetLength(int length) {
			text.Length = length;
		}

		/// <summary>
		/// index must be below GetLength(), or the indexer throws.
		/// </summary>
		public char CharAt(int index) {
			return text[index];
		}

		public void SetCharAt(int index, char value) {
			text[index] = value;
		}
	}
}
