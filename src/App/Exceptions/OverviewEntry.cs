namespace App.Exceptions {
	/// <summary>
	///   One line of an NNTP overview (XOVER).
	/// </summary>
	internal class OverviewEntry : SettingsBase {
		private int number = 0;
		private string subject = "";
		private string from = "";
		private string date = "";
		private string messageId = "";
		private string references = "";
		private int size = 0;
		private int lines = 0;
		private string otherHeaders = "";

		/// <summary>
		/// All fields stay zero or empty.
		/// </summary>
		internal OverviewEntry() {
		}

		/// <summary>
		/// Fields follow the overview line order: article number, subject, from, date, message-id,
		/// references, size in bytes, line count, then any further headers as one string.
		/// </summary>
		internal OverviewEntry(int number, string subject, string from, string date, string messageId, string references, int size, int lines, string otherHeaders) {
			this.number = number;
			this.subject = subject;
			this.from = from;
			this.date = date;
			this.messageId = messageId;
			this.references = references;
			this.size = size;
			this.lines = lines;
			this.otherHeaders = otherHeaders;
		}

		public int GetLines() {
			return lines;
		}

		public int GetNumber() {
			return number;
		}

		public int GetSize() {
			return size;
		}

		public string GetDate() {
			return date;
		}

		public string GetFrom() {
			return from;
		}

		public string GetMessageId() {
			return messageId;
		}

		public string GetOtherHeaders() {
			return otherHeaders;
		}

		public string GetReferences() {
			return references;
		}

		public string GetSubject() {
			return subject;
		}
	}
}
