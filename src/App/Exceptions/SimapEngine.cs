using System;

namespace App.Exceptions {
	
	internal class SimapEngine : ImapSession {
		public SimapEngine(Object obj, Object state) : base(obj, state) {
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
		/// Looks at the header text only; the body is not read.
		/// </summary>
		public bool IsEncrypted() { return SmimeOptions.IsSmime(GetHeaderText(), false); }
		public bool IsSigned() { return SmimeOptions.IsSmime(GetHeaderText(), true); }
		/// <summary>
		/// Operation codes are those of SmimeOptions.Run: 5 decrypt, 6 verify, 7 both.
		/// </summary>
		public void Decrypt() { RunSmime(5); }
		public void VerifySignature() { RunSmime(6); }
		public void DecryptAndVerifySignature() { RunSmime(7); }

		/// <summary>
		///   Decrypts or verifies the fetched message (its headers and text) in place.
		/// </summary>
		private void RunSmime(int operation) {
			// Run keeps the headers other than Content-* and MIME-Version, and swaps in the
			// mailer's new Content-* headers. The result goes back through AddHeader, with the
			// body replaced.
			smime.Headers = GetHeaderText();
			smime.Body = GetMessageBytes();
			smime.Run(operation);
			AddHeader(smime.Headers);
			SetMessageBytes(smime.Body);
		}
	}
}
