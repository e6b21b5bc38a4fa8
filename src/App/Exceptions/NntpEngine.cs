using System;

namespace App.Exceptions {
	internal class NntpEngine : NntpSession {
		public NntpEngine(Object obj, Object state) : base(obj, state) {
		}

		/// <summary>
		/// One set of S/MIME options per engine; the getters and setters pass straight through to
		/// it.
		/// </summary>
		private SmimeOptions smime = new SmimeOptions();

		public CertificateHandle GetCertificate() { return smime.Certificate; }
		public void SetCertificate(CertificateHandle value) { smime.Certificate = value; }
		public CertificateHandle GetSignerCert() { return smime.SignerCert; }
		public void SetSignerCert(CertificateHandle value) { smime.SignerCert = value; }
		public ObjectList GetRecipientCerts() { return smime.RecipientCerts; }
		public string GetEncryptingAlgorithm() { return smime.EncryptingAlgorithm; }
		public void SetEncryptingAlgorithm(string value) { smime.EncryptingAlgorithm = value; }
		public string GetSigningAlgorithm() { return smime.SigningAlgorithm; }
		public void SetSigningAlgorithm(string value) { smime.SigningAlgorithm = value; }
		public bool GetIncludeCertificate() { return smime.IncludeCertificate; }
		public void SetIncludeCertificate(bool value) { smime.IncludeCertificate = value; }
		public bool GetIncludeChain() { return smime.IncludeChain; }
		public void SetIncludeChain(bool value) { smime.IncludeChain = value; }
		public void AddRecipientCert(byte[] certificate) { smime.RecipientCerts.Add(new CertificateHandle(certificate)); }
		/// <summary>
		/// These numbers are the operation codes passed to SmimeOptions.Run. Codes 2 to 4 act on an
		/// article to post, and 5 to 7 act on an article read.
		/// </summary>
		public void Encrypt() { Post(2); }
		public void Sign() { Post(3); }
		public void SignAndEncrypt() { Post(4); }
		public void Decrypt() { Read(5); }
		public void VerifySignature() { Read(6); }
		public void DecryptAndVerifySignature() { Read(7); }

		/// <summary>
		///   Encrypts or signs the article to post: its body and ExtraHeaders.
		/// </summary>
		private void Post(int operation) {
			// Run replaces the options' headers and body, so the results are copied back
			// afterwards.
			smime.Headers = GetExtraHeaders();
			smime.Body = GetBodyBytes();
			smime.Run(operation);
			SetExtraHeaders(smime.Headers);
			SetBodyBytes(smime.Body);
		}

		/// <summary>
		///   Decrypts or verifies the article read: its headers and body.
		/// </summary>
		private void Read(int operation) {
			smime.Headers = HeaderBlock.Serialize(GetHeaders());
			smime.Body = GetBodyBytes();
			smime.Run(operation);
			// The result is parsed into the existing header list and also stored as the article
			// headers.
			HeaderBlock.ParseHeaders(GetHeaders(), smime.Headers);
			SetArticleHeaders(smime.Headers);
			SetBodyBytes(smime.Body);
		}
	}
}
