namespace App.Exceptions {
	/// <summary>
	///   A mailbox of an IMAP LIST or LSUB reply.
	/// </summary>
	internal sealed class MailboxEntry : SettingsBase {
		private string name = "";
		private string delimiter = "";
		private string flags = "";

		internal MailboxEntry() {
		}

		internal MailboxEntry(string name, string delimiter, string flags) {
			this.name = name;
			this.delimiter = delimiter;
			this.flags = flags;
		}

		public string GetName() {
			return name;
		}

		public string GetDelimiter() {
			return delimiter;
		}

		public string GetFlags() {
			return flags;
		}
	}
}
