// Stand-in for the native certificate object the TLS layer takes as client credentials: GetContext() is its
// certificate context.
using System;
using Org.BouncyCastle.Crypto;

namespace nsoftware.Sys.Internal.Public {
	internal sealed class Certificate {
		private IntPtr context;

		internal Certificate(byte[] der, AsymmetricKeyParameter key) {
			context = new CertContext(der, key, null).Handle();
		}

		public IntPtr GetContext() {
			return context;
		}
	}
}
