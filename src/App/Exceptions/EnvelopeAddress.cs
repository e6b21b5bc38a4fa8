using System;

namespace App.Exceptions {
	/// <summary>
	///   A recipient: display name, address, RCPT TO options and kind (0 To, 1 Cc, 2 Bcc).
	/// </summary>
	internal sealed class EnvelopeAddress {
		private string name = "";
		private string address = "";
		private string options = "";
		private int kind = 0;

		internal EnvelopeAddress() {
		}

		internal EnvelopeAddress(string name, string address, string options, int kind) {
			this.name = ByteSegments.v(name);
			this.address = ByteSegments.v(address);
			this.options = ByteSegments.v(options);
			this.kind = kind;
		}

		public string A() {
			return address;
		}

		public string g() {
			return options;
		}

		public int T() {
			return kind;
		}

		public void v(int kind) {
			this.kind = kind;
		}

		public string W() {
			return (name.Length == 0) ? address : name + " <" + address + ">";
		}
	}
}
