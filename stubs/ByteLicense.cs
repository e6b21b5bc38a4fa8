// Stand-in for the product's licence object: it only carries the saved key text (none here); it is
// never treated as a valid licence.
using System;
using System.ComponentModel;

namespace App.Exceptions {
	internal sealed class ByteLicense : License {
		private string key;

		internal ByteLicense(byte[] keyBytes) {
			key = (keyBytes == null) ? "" : System.Text.Encoding.Default.GetString(keyBytes).TrimEnd('\0');
		}

		public override string LicenseKey {
			get { return key; }
		}

		public override void Dispose() {
		}
	}
}
