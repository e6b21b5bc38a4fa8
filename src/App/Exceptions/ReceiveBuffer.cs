using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   Received text not yet taken by the engine (raw mode, e.g. an IMAP literal).
	/// </summary>
	internal sealed class ReceiveBuffer {
		private StringBuilder text = new StringBuilder();

		internal void Append(string value) {
			text.Append(value);
		}

		public int Length() {
			return text.Length;
		}

		/// <summary>
		/// start and length index the buffered text. Out-of-range values throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string Substring(int start, int length) {
			return text.ToString(start, length);
		}

		public void Remove(int start, int length) {
			text.Remove(start, length);
		}
	}
}
