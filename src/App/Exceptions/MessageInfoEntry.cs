namespace App.Exceptions {
	/// <summary>
	///   The summary of a fetched IMAP message.
	/// </summary>
	internal class MessageInfoEntry : SettingsBase {
		/// <summary>
		/// Fields start empty, so an entry from the parameterless constructor returns "" and 0,
		/// never null. The other constructor stores its arguments as given, nulls included.
		/// </summary>
		private string id = "";
		private string subject = "";
		private string date = "";
		private string from = "";
		private string flags = "";
		private long size = 0;
		private string messageId = "";
		private string threadId = "";
		private string labels = "";

		internal MessageInfoEntry() {
		}

		internal MessageInfoEntry(string id, string subject, string date, string from, string flags, long size, string messageId, string threadId, string labels) {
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

		public string GetDate() {
			return date;
		}

		public string GetFlags() {
			return flags;
		}

		public string GetFrom() {
			return from;
		}

		public string GetId() {
			return id;
		}

		public long GetSize() {
			return size;
		}

		public string GetSubject() {
			return subject;
		}
	}
}
