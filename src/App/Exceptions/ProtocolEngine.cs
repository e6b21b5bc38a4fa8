/*
 * Extends MailSender with S/MIME encryption and signing. Settings live in one SmimeOptions
 * instance; each of Encrypt, Sign and SignAndEncrypt copies the message's other headers and body
 * into it, runs one operation and writes both results back, so the message is replaced by its
 * processed form.
 */
using System;

namespace App.Exceptions {
	internal class ProtocolEngine : MailSender {
		public ProtocolEngine(Object obj, Object state) : base(obj, state) {
		}

		private SmimeOptions smime = new SmimeOptions();

		public CertificateHandle GetCertificate() { return smime.Certificate; }
		public void SetCertificate(CertificateHandle value) { smime.Certificate = value; }
		public string GetEncryptingAlgorithm() { return smime.EncryptingAlgorithm; }
		public void SetEncryptingAlgorithm(string value) { smime.EncryptingAlgorithm = value; }
		public string GetSigningAlgorithm() { return smime.SigningAlgorithm; }
		public void SetSigningAlgorithm(string value) { smime.SigningAlgorithm = value; }
		public bool GetIncludeCertificate() { return smime.IncludeCertificate; }
		public void SetIncludeCertificate(bool value) { smime.IncludeCertificate = value; }
		public bool GetIncludeChain() { return smime.IncludeChain; }
		public void SetIncludeChain(bool value) { smime.IncludeChain = value; }
		/// <summary>
		/// Recipient certificates accumulate across calls, and nothing here clears the list.
		/// </summary>
		public void AddRecipientCert(byte[] certificate) { smime.RecipientCerts.Add(new CertificateHandle(certificate)); }
		public void Encrypt() { RunSmime(2); }
		public void Sign() { RunSmime(3); }
		public void SignAndEncrypt() { RunSmime(4); }

		/// <summary>
		///   Encrypts or signs the message text in place; the S/MIME headers go into OtherHeaders.
		/// </summary>
		private void RunSmime(int operation) {
			// Run acts on smime's Headers and Body, so both are loaded first and stored back
			// afterwards; without the write-back the message would stay unchanged.
			smime.Headers = GetOtherHeaders();
			smime.Body = GetMessageBytes();
			smime.Run(operation);
			SetOtherHeaders(smime.Headers);
			SetMessageBytes(smime.Body);
		}
	}
}
