namespace App.Exceptions {
	/// <summary>
	///   One part of an IMAP message's BODYSTRUCTURE.
	/// </summary>
	internal class MessagePart2 : SettingsBase {
		private string partId = "";
		private long size = 0;
		private string contentType = "";
		private string fileName = "";
		private string encoding = "";
		private string parameters = "";
		private string multipartType = "";
		private string contentId = "";
		private string disposition = "";

		internal MessagePart2() {
		}

		internal MessagePart2(string partId, long size, string contentType, string fileName, string encoding, string parameters, string multipartType, string contentId, string disposition) {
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

		public string C() {
			return disposition;
		}

		public string g() {
			return encoding;
		}

		public string F() {
			return contentId;
		}

		public string j() {
			return contentType;
		}

		public string H() {
			return fileName;
		}

		public string p() {
			return partId;
		}

		public string i() {
			return multipartType;
		}

		public string d() {
			return parameters;
		}

		public long O() {
			return size;
		}
	}
}
