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

		internal OverviewEntry() {
		}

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

		public int y() {
			return lines;
		}

		public int N() {
			return number;
		}

		public int l() {
			return size;
		}

		public string C() {
			return date;
		}

		public string v() {
			return from;
		}

		public string E() {
			return messageId;
		}

		public string p() {
			return otherHeaders;
		}

		public string X() {
			return references;
		}

		public string u() {
			return subject;
		}
	}
}
