using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace App.Exceptions {
	/// <summary>
	///   The certificate manager behind the selection dialog: lists the system store names and the
	///   certificates of a store (system store, PFX or certificate file).
	/// </summary>
	internal class CertificateSession : ClientContext {
		/// <summary>
		/// The same fixed names are reported for both the user and the machine stores.
		/// </summary>
		private static readonly string[] StoreNames = {"My", "Root", "CA", "AddressBook", "TrustedPeople", "TrustedPublisher", "AuthRoot", "Disallowed"};
		private ICertificateEngine owner;
		private int storeType = 0;
		private byte[] store = ClientContext.EmptyBytes;
		private string storePassword = "";
		private CertificateHandle selected;

		/// <summary>
		/// Store and certificate events are raised on owner through ICertificateEngine.
		/// </summary>
		public CertificateSession(object owner, object syncRoot) : base(syncRoot) {
			this.owner = owner as ICertificateEngine;
		}

		public int GetStoreType() { return storeType; }
		public void SetStoreType(int value) { storeType = value; }
		public byte[] GetStore() { return store; }
		/// <summary>
		/// Null becomes an empty array so the store can always be read as a Latin-1 path.
		/// </summary>
		public void SetStore(byte[] value) { store = (value == null) ? ClientContext.EmptyBytes : value; }
		public string GetStorePassword() { return storePassword; }
		public void SetStorePassword(string value) { storePassword = (value == null) ? "" : value; }
		public void SetSelected(CertificateHandle certificate) { selected = certificate; }

		/// <summary>
		///   The user's system store names.
		/// </summary>
		public void ListUserStores() {
			foreach (string name in StoreNames) owner.FireStoreList(name);
		}

		/// <summary>
		///   The machine's system store names.
		/// </summary>
		public void ListMachineStores() {
			// Machine stores are listed with the same names as the user stores.
			ListUserStores();
		}

		/// <summary>
		///   The certificates of the current store; a PFX with a wrong password throws.
		/// </summary>
		public void ListCertificates() {
			// For types 0 to 2 the store bytes are a store name or file path, one byte per char.
			string path = ByteSegments.Latin1String(store);
			// Types 0 and 1 open the named system store for the current user or the local machine.
			if (storeType == 0 || storeType == 1) {
				X509Store system = new X509Store(path, storeType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
				system.Open(OpenFlags.ReadOnly);
				// The finally block closes the store even if an event handler throws during
				// listing.
				try {
					foreach (X509Certificate2 c in system.Certificates) List(DotNetUtilities.FromX509Certificate(c), c.HasPrivateKey);
				} finally {
					system.Close();
				}
			} else if (storeType == 2 || storeType == 3) {
				Pkcs12Store pfx = new Pkcs12StoreBuilder().Build();
				try {
					pfx.Load(new MemoryStream(storeType == 2 ? File.ReadAllBytes(path) : store), storePassword.ToCharArray());
				} catch (Exception e) {
					// Any load failure becomes error 10282, with the inner exception kept.
					throw new EngineException(e, 10282, "Cannot open the PFX store (wrong password or format): " + e.Message);
				}
				// Aliases without a certificate are skipped. IsKeyEntry tells the handler whether
				// a private key comes with it.
				foreach (string alias in pfx.Aliases) {
					if (pfx.GetCertificate(alias) != null) List(pfx.GetCertificate(alias).Certificate, pfx.IsKeyEntry(alias));
				}
			} else {
				// Any other store type yields a single certificate through CertificateHandle.
				CertificateHandle certificate = new CertificateHandle(storeType, store, storePassword, "*");
				List(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.GetEncoded()), certificate.HasPrivateKey());
			}
		}

		private void List(BcCertificate certificate, bool hasPrivateKey) {
			// The serial is reported as upper-case hex without leading zeros. For example, 255
			// becomes "FF".
			owner.FireCertList(certificate.GetEncoded(), certificate.SubjectDN.ToString(), certificate.IssuerDN.ToString(), certificate.SerialNumber.ToString(16).ToUpper(), hasPrivateKey);
		}
	}
}
