// Stand-in for the SChannel credential and CryptoAPI certificate name functions.
using System;

namespace nsoftware.Sys.Internal.Public {
	internal static class CertLib {
		public static SecHandle AcquireCredentials(int flags, bool isClient, bool validate, bool isDefault, int protocol, string host, string store, IntPtr certificate, SecHandle existing) {
			if (!isClient) throw new NSSystemException(unchecked((int)0x80090331), "Only client TLS sessions are supported here.");
			SecHandle credentials = new SecHandle();
			credentials.ClientCertificate = CertContext.Of<CertContext>(certificate);
			return credentials;
		}

		public static byte[] GetDEREncoded(IntPtr certificate) {
			return CertContext.Of<CertContext>(certificate).Der;
		}

		public static string GetSubject(IntPtr certificate) {
			return CertContext.Of<CertContext>(certificate).Parsed.SubjectDN.ToString();
		}

		public static string GetIssuer(IntPtr certificate) {
			return CertContext.Of<CertContext>(certificate).Parsed.IssuerDN.ToString();
		}
	}
}
