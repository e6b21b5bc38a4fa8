namespace App.Exceptions {
	/// <summary>
	///   One part of an IMAP message's BODYSTRUCTURE.
	/// </summary>
	internal class MessagePartEntry : SettingsBase {
		/// <summary>
		/// Defaults are empty strings and size 0, so an entry made without arguments never returns
		/// null. The full constructor keeps whatever it is given, null included.
		/// </summary>
		private string partId = "";
		private long size = 0;
		private string contentType = "";
		private string fileName = "";
		private string encoding = "";
		private string parameters = "";
		private string multipartType = "";
		private string contentId = "";
		private string disposition = "";

		internal MessagePartEntry() {
		}

		/// <summary>
		/// Arguments are stored one to one, in the same order as the fields.
		/// </summary>
		internal MessagePartEntry(string partId, long size, string contentType, string fileName, string encoding, string parameters, string multipartType, string contentId, string disposition) {
			this.partId = partId;
			this.size = size;
			this.contentType = contentType;
			this.fileName = fileName;
			this.encoding = encoding;
			this.parameters = parameters;
			this.multipartType = multipartType;
			this.contentId = contentId;
			this.disposition = disposition;
		}

		public string GetDisposition() {
			return disposition;
		}

		public string GetEncoding() {
			return encoding;
		}

		public string GetContentId() {
			return contentId;
		}

		public string GetContentType() {
			return contentType;
		}

		public string GetFileName() {
			return fileName;
		}

		public string GetPartId() {
			return partId;
		}

		public string GetMultipartType() {
			return multipartType;
		}

		public string GetParameters() {
			return parameters;
		}

		public long GetSize() {
			return size;
		}
	}
}
