using System;

namespace App.Exceptions {
	/// <summary>
	///   A recipient: display name, address, RCPT TO options and kind (0 To, 1 Cc, 2 Bcc).
	/// </summary>
	internal sealed class EnvelopeAddress : SettingsBase {
		private string name = "";
		private string address = "";
		private string options = "";
		private int kind = 0;

		internal EnvelopeAddress() {
		}

		/// <summary>
		/// Null parts become "", so the getters never return null.
		/// </summary>
		internal EnvelopeAddress(string name, string address, string options, int kind) {
			this.name = ByteSegments.EmptyIfNull(name);
			this.address = ByteSegments.EmptyIfNull(address);
			this.options = ByteSegments.EmptyIfNull(options);
			this.kind = kind;
		}

		public string GetAddress() {
			return address;
		}

		public void SetAddress(string value) {
			address = ByteSegments.EmptyIfNull(value);
		}

		public string GetName() {
			return name;
		}

		public void SetName(string value) {
			name = ByteSegments.EmptyIfNull(value);
		}

		public void SetOptions(string value) {
			options = ByteSegments.EmptyIfNull(value);
		}

		public string GetOptions() {
			return options;
		}

		public int GetKind() {
			return kind;
		}

		public void SetKind(int kind) {
			this.kind = kind;
		}

		/// <summary>
		/// Without a name the result is the bare address, otherwise "Ann &lt;a@x&gt;". The name is
		/// used as stored, with no quoting or encoding here.
		/// </summary>
		public string ToHeaderText() {
			return (name.Length == 0) ? address : name + " <" + address + ">";
		}
	}
}
