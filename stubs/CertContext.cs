// Stand-in for a CryptoAPI certificate context (PCCERT_CONTEXT): a certificate, its private key when one
// goes with it, and its issuer in the chain it came with; handed out as IntPtr handles.
using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Crypto;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace nsoftware.Sys.Internal.Public {
	internal sealed class CertContext {
		internal byte[] Der;
		internal AsymmetricKeyParameter Key;
		internal CertContext Issuer;
		internal BcCertificate Parsed;

		internal CertContext(byte[] der, AsymmetricKeyParameter key, CertContext issuer) {
			Der = der;
			Key = key;
			Issuer = issuer;
			Parsed = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(der);
		}

		internal IntPtr Handle() {
			return GCHandle.ToIntPtr(GCHandle.Alloc(this));
		}

		internal static T Of<T>(IntPtr handle) where T : class {
			return (handle == IntPtr.Zero) ? null : (T)GCHandle.FromIntPtr(handle).Target;
		}

		internal static void Free(IntPtr handle) {
			if (handle != IntPtr.Zero) GCHandle.FromIntPtr(handle).Free();
		}
	}
}
