namespace App.Exceptions {
	/// <summary>
	///   The summary of a fetched IMAP message.
	/// </summary>
	internal class MessageInfo2 : SettingsBase {
		private string id = "";
		private string subject = "";
		private string date = "";
		private string from = "";
		private string flags = "";
		private long size = 0;
		private string messageId = "";
		private string threadId = "";
		private string labels = "";

		internal MessageInfo2() {
		}

		internal MessageInfo2(string id, string subject, string date, string from, string flags, long size, string messageId, string threadId, string labels) {
			this.id = id;
			this.subject = subject;
			this.date = date;
			this.from = from;
			this.flags = flags;
			this.size = size;
			this.messageId = messageId;
			this.threadId = threadId;
			this.labels = labels;
		}

		public string H() {
			return date;
		}

		public string g() {
			return flags;
		}

		public string u() {
			return from;
		}

		public string s() {
			return id;
		}

		public long d() {
			return size;
		}

		public string p() {
			return subject;
		}
	}
}
