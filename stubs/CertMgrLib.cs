// Stand-in for the CryptoAPI chain functions: a chain is the certificate, the issuers it came with and,
// when found, its root from the system stores (Mono's X509Store).
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace nsoftware.Sys.Internal.Public {
	internal static class CertMgrLib {
		private sealed class Cursor {
			internal CertContext[] Chain;
			internal int Index;
		}

		/// <summary>
		/// revocationCheck is ignored here, whereas CryptoAPI's CertGetCertificateChain checks
		/// revocation when its flags ask for it.
		/// </summary>
		public static IntPtr GetChainContext(IntPtr certificate, int revocationCheck) {
			List<CertContext> chain = new List<CertContext>();
			for (CertContext c = CertContext.Of<CertContext>(certificate); c != null; c = c.Issuer) chain.Add(c);
			CertContext last = chain[chain.Count - 1];
			if (!last.Parsed.IssuerDN.Equivalent(last.Parsed.SubjectDN)) {
				CertContext root = Roots().Find(r => r.Parsed.SubjectDN.Equivalent(last.Parsed.IssuerDN));
				if (root != null) chain.Add(root);
			}
			return Handle(new Cursor {Chain = chain.ToArray()});
		}

		/// <summary>
		///   The trusted roots: the Root stores of the machine and of the user.
		/// </summary>
		internal static List<CertContext> Roots() {
			List<CertContext> roots = new List<CertContext>();
			foreach (StoreLocation location in new StoreLocation[] {StoreLocation.LocalMachine, StoreLocation.CurrentUser}) {
				X509Store store = new X509Store(StoreName.Root, location);
				try {
					store.Open(OpenFlags.ReadOnly);
					foreach (X509Certificate2 c in store.Certificates) roots.Add(new CertContext(c.RawData, null, null));
				} catch (Exception) {
				} finally {
					store.Close();
				}
			}
			return roots;
		}

		internal static CertContext[] Chain(IntPtr chainContext) {
			return CertContext.Of<Cursor>(chainContext).Chain;
		}

		private static IntPtr Handle(object value) {
			return System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(value));
		}

		public static IntPtr GetChain(IntPtr chainContext) {
			return chainContext;
		}

		/// <summary>
		/// Fixed at one simple chain here, whereas a CryptoAPI chain context may hold several
		/// (cChain); GetNextChain therefore always ends the walk.
		/// </summary>
		public static int GetChainCount(IntPtr chainContext) {
			return 1;
		}

		public static IntPtr GetChainElem(IntPtr chain) {
			return Handle(new Cursor {Chain = Chain(chain), Index = 0});
		}

		public static int GetChainElemCount(IntPtr chain) {
			return Chain(chain).Length;
		}

		public static IntPtr GetCertContext(IntPtr element) {
			Cursor cursor = CertContext.Of<Cursor>(element);
			return (cursor.Index < cursor.Chain.Length) ? cursor.Chain[cursor.Index].Handle() : IntPtr.Zero;
		}

		public static IntPtr GetNextChainElem(IntPtr element) {
			Cursor cursor = CertContext.Of<Cursor>(element);
			return Handle(new Cursor {Chain = cursor.Chain, Index = cursor.Index + 1});
		}

		public static IntPtr GetNextChain(IntPtr chain) {
			return IntPtr.Zero;
		}
	}
}
