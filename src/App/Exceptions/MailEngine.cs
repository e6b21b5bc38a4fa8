using System;
namespace App.Exceptions {
	internal class MailEngine : Pop3Client {
		public MailEngine(Object obj, Object state) : base(obj, state) {
		}

		private SmimeOptions smime = new SmimeOptions();

		public CertificateHandle GetCertificate() { return smime.Certificate; }
		public void SetCertificate(CertificateHandle value) { smime.Certificate = value; }
		public CertificateHandle GetSignerCert() { return smime.SignerCert; }
		public void SetSignerCert(CertificateHandle value) { smime.SignerCert = value; }
		public ObjectList GetSignerCertChain() { return smime.SignerCertChain; }
		public string GetSigningAlgorithm() { return smime.SigningAlgorithm; }
		public void SetSigningAlgorithm(string value) { smime.SigningAlgorithm = value; }
		/// <summary>
		/// Both checks look only at the header text; the second argument picks signed (true) or
		/// encrypted (false).
		/// </summary>
		public bool IsMessageEncrypted() { return SmimeOptions.IsSmime(GetHeadersText(), false); }
		public bool IsMessageSigned() { return SmimeOptions.IsSmime(GetHeadersText(), true); }
		public void Decrypt() { RunSmime(5); }
		public void VerifySignature() { RunSmime(6); }
		public void DecryptAndVerify() { RunSmime(7); }

		/// <summary>
		///   Decrypts or verifies the retrieved message (its headers and body) in place.
		/// </summary>
		private void RunSmime(int operation) {
			smime.Headers = GetHeadersText();
			smime.Body = GetBodyBytes();
			// Operation 5 decrypts, 6 verifies and 7 does both. The message is then rebuilt from
			// whatever smime.Headers and smime.Body hold after Run.
			smime.Run(operation);
			ParseHeaderBlock(smime.Headers);
			AppendBody(smime.Body);
		}
	}
}
