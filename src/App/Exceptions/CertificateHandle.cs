using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace App.Exceptions {
	/// <summary>
	///   A certificate, with its private key when the store holds one, loaded from a store by type:
	///   0 user and 1 machine system stores, 2 PFX file, 3 PFX blob, 6 PEM file, 7 PEM blob,
	///   8 certificate file, 9 certificate blob (DER or PEM), 99 any of the file or blob formats.
	/// </summary>
	internal sealed class CertificateHandle {
		private int storeType;
		private byte[] store;
		private string storePassword = "";
		private BcCertificate certificate;
		private AsymmetricKeyParameter privateKey;
		private RSA dotNetKey;
		private BcCertificate[] chain = new BcCertificate[0];

		internal CertificateHandle(byte[] encoded) {
			// A blob handle takes the first certificate in the data, with no key and an empty
			// chain.
			storeType = 9;
			store = encoded;
			certificate = ReadCertificates(encoded)[0];
		}

		internal CertificateHandle(string certificateFile) {
			storeType = 8;
			// The path is kept as Latin-1 bytes, the same form the other constructors store.
			store = ByteSegments.Latin1Bytes(certificateFile);
			certificate = ReadCertificates(ReadFile(certificateFile))[0];
		}

		internal CertificateHandle(int storeType, string store, string storePassword, string subject) : this(storeType, ByteSegments.Latin1Bytes(store), storePassword, subject) {
		}

		internal CertificateHandle(int storeType, byte[] store, string storePassword, string subject) {
			this.storeType = storeType;
			// A null store or password becomes empty, so later calls need no null checks.
			this.store = (store == null) ? ClientContext.EmptyBytes : store;
			this.storePassword = (storePassword == null) ? "" : storePassword;
			// For file and system-store types, the store bytes hold a path or a store name.
			string path = ByteSegments.Latin1String(this.store);
			switch (storeType) {
				case 0:
				// Types 0 and 1 differ only in store location.
				case 1: LoadSystemStore(path, storeType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine, subject); break;
				case 2: LoadPfx(ReadFile(path), subject); break;
				case 3: LoadPfx(this.store, subject); break;
				case 6: LoadPem(ReadFile(path), subject); break;
				case 7: LoadPem(this.store, subject); break;
				case 8: certificate = ReadCertificates(ReadFile(path))[0]; break;
				case 9: certificate = ReadCertificates(this.store)[0]; break;
				// A path that exists is read; otherwise the store bytes are taken as the content.
				case 99: LoadAny(File.Exists(path) ? ReadFile(path) : this.store, subject); break;
				default: throw new EngineException(10281, "Unsupported certificate store type: " + storeType + ".");
			}
		}

		private static byte[] ReadFile(string path) {
			try {
				return File.ReadAllBytes(path);
			} catch (Exception e) {
				throw new EngineException(e, 10281, "Cannot read certificate store " + path + ": " + e.Message);
			}
		}

		/// <summary>
		///   DER or PEM certificates (PEM may hold several).
		/// </summary>
		private static BcCertificate[] ReadCertificates(byte[] data) {
			List<BcCertificate> certificates = new List<BcCertificate>();
			try {
				foreach (BcCertificate c in new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificates(data)) certificates.Add(c);
			} catch (Exception e) {
				throw new EngineException(e, 10280, "Unable to parse certificate: " + e.Message);
			}
			// An empty result also throws, so callers can take element 0.
			if (certificates.Count == 0) throw new EngineException(10280, "Unable to parse certificate: no certificate found.");
			return certificates.ToArray();
		}

		private void LoadAny(byte[] data, string subject) {
			string text = Encoding.ASCII.GetString(data);
			// Detection order: PEM with a private key, then PEM or data not starting with a
			// SEQUENCE as certificates, then PFX, with a certificate as the fallback.
			if (text.Contains("-----BEGIN") && text.Contains("PRIVATE KEY")) LoadPem(data, subject);
			else if (text.Contains("-----BEGIN") || data.Length == 0 || data[0] != 0x30) certificate = ReadCertificates(data)[0];
			else {
				try {
					LoadPfx(data, subject);
				} catch (EngineException) {
					certificate = ReadCertificates(data)[0];
				}
			}
		}

		private void LoadPfx(byte[] data, string subject) {
			Pkcs12Store pfx;
			try {
				pfx = new Pkcs12StoreBuilder().Build();
				pfx.Load(new MemoryStream(data), storePassword.ToCharArray());
			} catch (Exception e) {
				throw new EngineException(e, 10282, "Cannot open the PFX store (wrong password or format): " + e.Message);
			}
			List<string> aliases = new List<string>();
			foreach (string alias in pfx.Aliases) aliases.Add(alias);
			// Rank: an exact subject counts 2 and a key entry counts 1. An exact match without a
			// key (2) beats a partial match with one (1).
			Func<string, int> rank = a => (Exact(pfx.GetCertificate(a)?.Certificate, subject) ? 2 : 0) + (pfx.IsKeyEntry(a) ? 1 : 0);
			// Sorts by descending rank; Matches still filters each alias below.
			aliases.Sort((x, y) => rank(y).CompareTo(rank(x)));
			foreach (string alias in aliases) {
				X509CertificateEntry entry = pfx.GetCertificate(alias);
				if (entry == null || !Matches(entry.Certificate, subject)) continue;
				certificate = entry.Certificate;
				if (pfx.IsKeyEntry(alias)) privateKey = pfx.GetKey(alias).Key;
				X509CertificateEntry[] entries = pfx.GetCertificateChain(alias);
				// The chain is the one the store holds for this alias. Without one, the empty
				// default stays.
				if (entries != null) chain = Array.ConvertAll(entries, c => c.Certificate);
				return;
			}
			throw new EngineException(10283, "No certificate matching \"" + subject + "\" in the store.");
		}

		private void LoadPem(byte[] data, string subject) {
			List<BcCertificate> certificates = new List<BcCertificate>();
			try {
				// Encrypted PEM objects are opened with the store password.
				PemReader reader = new PemReader(new StreamReader(new MemoryStream(data)), new Password(storePassword));
				object item;
				while ((item = reader.ReadObject()) != null) {
					if (item is BcCertificate) certificates.Add((BcCertificate)item);
					else if (item is AsymmetricCipherKeyPair) privateKey = ((AsymmetricCipherKeyPair)item).Private;
					else if (item is AsymmetricKeyParameter && ((AsymmetricKeyParameter)item).IsPrivate) privateKey = (AsymmetricKeyParameter)item;
				}
			} catch (Exception e) {
				throw new EngineException(e, 10282, "Cannot read the PEM store: " + e.Message);
			}
			// An exact subject is preferred over a partial match; within each, file order decides.
			certificate = certificates.Find(c => Exact(c, subject)) ?? certificates.Find(c => Matches(c, subject));
			if (certificate == null) throw new EngineException(10283, "No certificate matching \"" + subject + "\" in the store.");
			// Every certificate in the file becomes the chain that GetChain searches.
			chain = certificates.ToArray();
		}

		private void LoadSystemStore(string name, StoreLocation location, string subject) {
			// An empty name opens the personal store "My".
			X509Store system = new X509Store(name.Length > 0 ? name : "My", location);
			try {
				system.Open(OpenFlags.ReadOnly);
				X509Certificate2 found = null;
				bool foundExact = false;
				foreach (X509Certificate2 c in system.Certificates) {
					BcCertificate candidate = DotNetUtilities.FromX509Certificate(c);
					if (!Matches(candidate, subject)) continue;
					bool exact = Exact(candidate, subject);
					// Prefers an exact match, then, among equals, one with a private key.
					// Otherwise the first found stays.
					if (found == null || (exact && !foundExact) || (exact == foundExact && !found.HasPrivateKey && c.HasPrivateKey)) {
						found = c;
						foundExact = exact;
					}
				}
				if (found == null) throw new EngineException(10283, "No certificate matching \"" + subject + "\" in the " + location + " store " + name + ".");
				certificate = DotNetUtilities.FromX509Certificate(found);
				if (found.HasPrivateKey) {
					// A key that cannot be exported with its private part throws
					// CryptographicException, which is reported as error 271.
					dotNetKey = (RSA)found.PrivateKey;
					privateKey = DotNetUtilities.GetRsaKeyPair(dotNetKey.ExportParameters(true)).Private;
				}
			} catch (CryptographicException e) {
				throw new EngineException(e, 271, "Cannot open certificate store " + name + ": " + e.Message);
			} finally {
				// The store is closed on every path, errors included.
				system.Close();
			}
		}

		/// <summary>
		///   "*" or "" selects any certificate; otherwise the exact subject, else one whose subject contains it.
		/// </summary>
		private static bool Matches(BcCertificate c, string subject) {
			// Case-insensitive. A substring of the subject DN also matches, so one component such
			// as CN=x selects a DN that contains it.
			if (subject == null || subject.Length == 0 || subject == "*") return true;
			string dn = c.SubjectDN.ToString();
			return dn.Equals(subject, StringComparison.OrdinalIgnoreCase) || dn.IndexOf(subject, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static bool Exact(BcCertificate c, string subject) {
			// A null certificate never matches exactly; PFX aliases without a certificate pass
			// null here.
			return c != null && c.SubjectDN.ToString().Equals(subject, StringComparison.OrdinalIgnoreCase);
		}

		private sealed class Password : IPasswordFinder {
			private string password;

			internal Password(string password) {
				this.password = password;
			}

			public char[] GetPassword() {
				return password.ToCharArray();
			}
		}

		public int GetStoreType() {
			return storeType;
		}

		public byte[] GetStore() {
			return store;
		}

		public string GetStorePassword() {
			return storePassword;
		}

		public string GetSubject() {
			return certificate.SubjectDN.ToString();
		}

		public string GetIssuer() {
			return certificate.IssuerDN.ToString();
		}

		public string GetExpirationDate() {
			// Invariant culture, so the month name does not depend on the locale.
			return certificate.NotAfter.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public string GetSerialNumber() {
			// Uppercase hex without separators.
			return certificate.SerialNumber.ToString(16).ToUpper();
		}

		/// <summary>
		///   The key as PEM text: the private key when there is one, else the public key.
		/// </summary>
		public string GetKeyPem() {
			StringWriter text = new StringWriter();
			PemWriter pem = new PemWriter(text);
			// The private key is preferred; without one, the certificate's public key is written.
			pem.WriteObject(privateKey != null ? (object)privateKey : certificate.GetPublicKey());
			pem.Writer.Flush();
			return text.ToString();
		}

		/// <summary>
		///   The certificate as PEM text bytes.
		/// </summary>
		public byte[] GetPem() {
			return ByteSegments.ToPem(GetEncoded(), "CERTIFICATE");
		}

		public byte[] GetEncoded() {
			return certificate.GetEncoded();
		}

		public bool HasPrivateKey() {
			return privateKey != null;
		}

		/// <summary>
		///   The chain, this certificate first, then the issuers found beside it in its store.
		/// </summary>
		public CertificateHandle[] GetChain() {
			List<CertificateHandle> result = new List<CertificateHandle>();
			result.Add(this);
			BcCertificate current = certificate;
			// Stops at a self-issued certificate, or when no issuer is among the store's
			// certificates.
			while (!current.SubjectDN.Equivalent(current.IssuerDN)) {
				// Issuers are matched by DN alone, and the first certificate with that subject is
				// taken.
				BcCertificate issuer = Array.Find(chain, c => c.SubjectDN.Equivalent(current.IssuerDN));
				if (issuer == null) break;
				// Each issuer becomes a blob handle with no key and an empty chain.
				result.Add(new CertificateHandle(issuer.GetEncoded()));
				current = issuer;
			}
			return result.ToArray();
		}

		public AsymmetricKeyParameter GetPrivateKey() {
			return privateKey;
		}

		public RSA GetRsaKey() {
			return dotNetKey;
		}
	}
}
