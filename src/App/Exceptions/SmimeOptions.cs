using System;

namespace App.Exceptions {
	/// <summary>
	///   The S/MIME settings of a protocol engine and the operations it runs through a SecureMailer on the
	///   message it holds: the Content-* headers and body of the message go in, and come back replaced.
	/// </summary>
	internal sealed class SmimeOptions {
		internal CertificateHandle Certificate;
		internal CertificateHandle SignerCert;
		internal ObjectList SignerCertChain = new ObjectList();
		internal ObjectList RecipientCerts = new ObjectList();
		internal string EncryptingAlgorithm = "3DES";
		internal string SigningAlgorithm = "SHA1";
		internal bool IncludeCertificate = true;
		internal bool IncludeChain = false;
		internal string Headers = "";
		internal byte[] Body = ClientContext.EmptyBytes;

		/// <summary>
		///   Whether the headers say the message is signed (or else encrypted).
		/// </summary>
		internal static bool IsSmime(string headers, bool signed) {
			// A mailer with no owner, used only to parse the headers. The body plays no part.
			SecureMailer mailer = new SecureMailer(null, null);
			mailer.ParseHeaders(headers);
			return signed ? mailer.IsSignedMessage() : mailer.IsEnvelopedMessage();
		}

		/// <summary>
		///   Runs a SecureMailer operation (2 envelope, 3 sign, 4 both, 5 decrypt, 6 verify, 7 decrypt and
		///   verify) on Headers and Body; the other headers of the message are kept.
		/// </summary>
		internal void Run(int operation) {
			SecureMailer mailer = new SecureMailer(null, null);
			string other = "";
			ObjectList list = new ObjectList();
			HeaderBlock.ParseHeaders(list, Headers);
			ObjectList content = new ObjectList();
			foreach (HeaderValue header in list) {
				// Names match regardless of case. Content-* headers go to the mailer, whose output
				// replaces them. MIME-Version is dropped and every other header is kept in its
				// order.
				if (header.GetName().ToLower().StartsWith("content-")) content.Add(header);
				else if (!header.HasName("MIME-Version")) other += header.GetName() + ": " + header.GetValue() + "\r\n";
			}
			mailer.ParseHeaders(HeaderBlock.Serialize(content));
			mailer.SetMessage(Body);
			mailer.SetSigningCertificate(Certificate);
			// Decrypting alone (5) passes no signer certificate, so one left from an earlier run
			// is not reused.
			mailer.SetSignerCertificate((operation == 5) ? null : SignerCert);
			mailer.SetIncludeCertificate(IncludeCertificate);
			mailer.SetIncludeChain(IncludeChain);
			mailer.SetDigestAlgorithm(SigningAlgorithm);
			mailer.SetAlgorithm(EncryptingAlgorithm);
			// Recipients go in as DER bytes.
			foreach (CertificateHandle recipient in RecipientCerts) mailer.AddCertificate(recipient.GetEncoded());
			mailer.RunOperation(operation);
			Body = mailer.GetMessage();
			// Kept headers come first, then the headers the mailer produced.
			Headers = other + mailer.GetHeadersText();
			// Only operations 5 to 7 read back the signer certificate and verified chain,
			// replacing the earlier values.
			if (operation >= 5) {
				SignerCert = mailer.GetSignerCertificate();
				SignerCertChain = mailer.GetVerifiedCertificates();
			}
		}
	}
}
