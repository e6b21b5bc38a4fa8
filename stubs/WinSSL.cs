// Stand-in for the Windows security functions: SSPI context and CryptoAPI certificate releases, the
// system certificate store opener (Mono's X509Store), and the key container functions (RSA keys of
// RSACryptoServiceProvider, kept per container name).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.Sys.Internal.Public {
	internal static class WinSSL {
		public const uint PROV_RSA_FULL = 1;
		public const uint PROV_DSS = 3;
		public const uint PROV_RSA_SCHANNEL = 12;
		public const uint PROV_DSS_DH = 13;
		public const uint PROV_DH_SCHANNEL = 18;
		public const uint PROV_RSA_AES = 24;
		public const uint CRYPT_NEWKEYSET = 8;
		public const int NTE_BAD_KEYSET = unchecked((int)0x80090016);

		public static bool CertFreeCertificateContext(IntPtr certificate) {
			CertContext.Free(certificate);
			return true;
		}

		public static void CertFreeCertificateChain(IntPtr chain) {
			CertContext.Free(chain);
		}

		public static int DeleteSecurityContext(SecHandle context) {
			context.Session = null;
			return 0;
		}

		public static IntPtr CertOpenStore(int provider, int encoding, IntPtr cryptProvider, int flags, string name) {
			try {
				X509Store store = new X509Store(name, ((flags & 0x20000) != 0) ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
				store.Open(OpenFlags.ReadWrite);
				return System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(store));
			} catch (Exception e) {
				NSSystem.LastError = e.HResult;
				return IntPtr.Zero;
			}
		}

		private static IntPtr Keep(RSACryptoServiceProvider key) {
			return System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(key));
		}

		public static bool CryptAcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags) {
			CspParameters parameters = new CspParameters((int)providerType, providerName, container);
			if ((flags & CRYPT_NEWKEYSET) == 0) parameters.Flags = CspProviderFlags.UseExistingKey;
			try {
				provider = Keep(new RSACryptoServiceProvider(parameters));
				return true;
			} catch (CryptographicException) {
				NSSystem.LastError = NTE_BAD_KEYSET;
				return false;
			}
		}

		public static bool CryptReleaseContext(IntPtr provider, int flags) {
			CertContext.Free(provider);
			return true;
		}

		public static bool CryptDestroyKey(IntPtr key) {
			CertContext.Free(key);
			return true;
		}

		/// <summary>
		/// keySpec is ignored, and the call always succeeds with the container's one RSA object,
		/// whereas CryptoAPI's CryptGetUserKey fails when the requested key pair does not exist.
		/// </summary>
		public static bool CryptGetUserKey(IntPtr provider, int keySpec, ref IntPtr key) {
			key = Keep(CertContext.Of<RSACryptoServiceProvider>(provider));
			return true;
		}

		/// <summary>
		/// algorithm and flags are ignored, and an existing key pair is kept, whereas CryptoAPI's
		/// CryptGenKey makes a fresh pair that replaces the container's key.
		/// </summary>
		public static bool CryptGenKey(IntPtr provider, int algorithm, uint flags, ref IntPtr key) {
			RSACryptoServiceProvider rsa = CertContext.Of<RSACryptoServiceProvider>(provider);
			rsa.ExportParameters(false); // the container makes its key pair when first used
			key = Keep(rsa);
			return true;
		}

		public static bool CryptImportKey(IntPtr provider, byte[] blob, int length, IntPtr publicKey, uint flags, ref IntPtr key) {
			RSACryptoServiceProvider rsa = CertContext.Of<RSACryptoServiceProvider>(provider);
			try {
				rsa.ImportCspBlob(blob);
			} catch (CryptographicException e) {
				NSSystem.LastError = e.HResult;
				return false;
			}
			key = Keep(rsa);
			return true;
		}
	}
}
