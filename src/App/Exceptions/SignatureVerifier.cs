using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using BcContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;

namespace App.Exceptions {
	/// <summary>
	///   Reads S/MIME: decrypts enveloped data, verifies multipart/signed and signed-data, unpacks compressed
	///   data, firing RecipientInfo and SignerCertInfo; the decoded entity goes to the output.
	/// </summary>
	internal class SignatureVerifier {
		private ISmimeComponent component;
		private MessageStreamAdapter output;
		private bool decrypt = false;
		private bool verify = false;
		private bool parseInternalHeaders = true;
		private CertificateHandle ownCertificate;
		private CertificateHandle verifyCertificate;
		private string recipientCert = "";
		private string recipientCertFile = "";
		private ObjectList candidates = new ObjectList();
		private string entityHeaders = "";
		private string algorithm = "";
		private CertificateHandle signerCertificate;
		private ObjectList chain = new ObjectList();
		private string capabilities = "";

		internal SignatureVerifier(ISmimeComponent component, object syncRoot, MessageStreamAdapter output) {
			this.component = component;
			this.output = output;
		}

		public void SetDecrypt(bool value) { decrypt = value; }
		public void SetVerify(bool value) { verify = value; }
		public void SetOwnCertificate(CertificateHandle certificate) { ownCertificate = certificate; }
		public void SetVerifyCertificate(CertificateHandle certificate) { verifyCertificate = certificate; }
		public void SetRecipientCert(string value) { recipientCert = ByteSegments.EmptyIfNull(value); }
		public void SetRecipientCertFile(string value) { recipientCertFile = ByteSegments.EmptyIfNull(value); }
		public void SetParseInternalHeaders(bool value) { parseInternalHeaders = value; }
		public void SetCandidates(ObjectList certificates) { candidates = certificates; }
		public string GetEntityHeaders() { return entityHeaders; }
		public string GetAlgorithm() { return algorithm; }
		public CertificateHandle GetSignerCertificate() { return signerCertificate; }
		public ObjectList GetChain() { return chain; }
		public string GetCapabilities() { return capabilities; }

		/// <summary>
		///   Decodes the message given by its outer headers and body, layer by layer.
		/// </summary>
		public void Decode(string outerHeaders, MessageStreamAdapter input) {
			string headers = outerHeaders;
			byte[] body = MimeEngine.ReadAll(input);
			// At most four nested layers are unwrapped. The first layer must be S/MIME, and a
			// later non-S/MIME layer ends the loop as the decoded entity.
			for (int layer = 0; layer < 4; layer++) {
				ObjectList list = new ObjectList();
				HeaderBlock.ParseHeaders(list, headers);
				string type = SecureMailer.ExtractText(list, "Content-Type");
				string mimeType = type.Split(';')[0].Trim().ToLower();
				byte[] entity;
				try {
					if (mimeType == "multipart/signed") {
						// When only decrypting, a signed layer is left intact rather than
						// verified.
						if (decrypt && !verify) break;
						// The signed bytes are checked in CRLF form, so line endings are
						// normalized first.
						entity = Detached(type, MimeEngine.ToCrLf(body));
					} else if (mimeType.EndsWith("pkcs7-mime") || mimeType.EndsWith("pkcs7-signature")) {
						entity = Pkcs7(ToDer(body));
						// A null entity means an encrypted layer that was not decrypted, or signed
						// data skipped while only decrypting. It ends decoding, unless only
						// verification was asked for, in which case it is an error.
						if (entity == null && (decrypt || !verify)) break;
						if (entity == null) throw new EngineException(10284, "The message is not signed: it is encrypted.");
					} else if (layer == 0) {
						throw new EngineException(10284, "The message is not an S/MIME message (Content-Type: " + type + ").");
					} else {
						break;
					}
				} catch (CmsException e) {
					// CMS and argument errors both surface as EngineException 10284.
					throw new EngineException(e, 10284, "Invalid S/MIME data: " + e.Message);
				} catch (ArgumentException e) {
					throw new EngineException(e, 10284, "Invalid S/MIME data: " + e.Message);
				}
				// The headers keep the CRLF of their last line, and the body starts after the
				// blank line. Example: "A: b\r\n\r\nX" gives split 4, headers "A: b\r\n" and body
				// "X".
				int split = MimeEngine.IndexOf(entity, ByteSegments.Latin1Bytes("\r\n\r\n"), 0);
				headers = (split < 0) ? "" : ByteSegments.Latin1String(ByteSegments.SubArray(entity, 0, split + 2));
				body = (split < 0) ? entity : ByteSegments.SubArray(entity, split + 4, entity.Length - split - 4);
				// Without internal header parsing, the whole entity, headers included, is passed
				// on as the body.
				if (!parseInternalHeaders) body = entity;
			}
			// Holds the headers of the innermost layer reached.
			entityHeaders = headers;
			if (output != null) output.Write(body);
		}

		private static byte[] ToDer(byte[] body) {
			// 0x30 is the DER SEQUENCE tag. Anything else is read as base64 with line breaks
			// removed.
			if (body.Length > 0 && body[0] == 0x30) return body;
			return Convert.FromBase64String(ByteSegments.Latin1String(body).Replace("\r", "").Replace("\n", "").Trim());
		}

		/// <summary>
		/// The signed content runs from the line after the first boundary to just before the CRLF
		/// that precedes the next boundary; that CRLF belongs to the delimiter. The signature is
		/// the second part's body, after its blank line.
		/// </summary>
		private byte[] Detached(string type, byte[] body) {
			MimePart parameters = new MimePart(true, null);
			parameters.SetContentType(type);
			byte[] delimiter = ByteSegments.Latin1Bytes("--" + parameters.GetBoundary());
			int start = MimeEngine.IndexOf(body, delimiter, 0);
			if (start < 0 || parameters.GetBoundary().Length == 0) throw new EngineException(10284, "Invalid multipart/signed message: boundary not found.");
			start = MimeEngine.IndexOf(body, ClientContext.CrLf, start) + 2;
			int end = MimeEngine.IndexOf(body, ByteSegments.Latin1Bytes("\r\n--" + parameters.GetBoundary()), start);
			byte[] rest = ByteSegments.SubArray(body, end + 2, body.Length - end - 2);
			int signature = MimeEngine.IndexOf(rest, ByteSegments.Latin1Bytes("\r\n\r\n"), 0) + 4;
			int signatureEnd = MimeEngine.IndexOf(rest, delimiter, signature);
			if (end < 0 || signature < 4 || signatureEnd < 0) throw new EngineException(10284, "Invalid multipart/signed message: the signature part is incomplete.");
			byte[] signed = ByteSegments.SubArray(body, start, end - start);
			byte[] der = ToDer(ByteSegments.SubArray(rest, signature, signatureEnd - signature));
			Verify(new CmsSignedData(new CmsProcessableByteArray(signed), der));
			return signed;
		}

		private byte[] Pkcs7(byte[] der) {
			BcContentInfo info = BcContentInfo.GetInstance(Asn1Object.FromByteArray(der));
			// Enveloped data is decrypted and compressed data is unpacked. Anything else is read
			// as signed data.
			if (info.ContentType.Equals(CmsObjectIdentifiers.EnvelopedData)) return Envelope(new CmsEnvelopedData(der));
			if (info.ContentType.Equals(CmsObjectIdentifiers.CompressedData)) return new CmsCompressedData(der).GetContent();
			if (decrypt && !verify) return null;
			CmsSignedData signed = new CmsSignedData(der);
			Verify(signed);
			System.IO.MemoryStream content = new System.IO.MemoryStream();
			signed.SignedContent.Write(content);
			return content.ToArray();
		}

		private byte[] Envelope(CmsEnvelopedData enveloped) {
			algorithm = AlgorithmName(enveloped.EncryptionAlgOid, enveloped.EncryptionAlgorithmID.Parameters);
			X509Certificate match = null;
			// The certificate to match is taken from recipientCert, then recipientCertFile, then
			// the own certificate.
			if (recipientCert.Length > 0) match = new X509CertificateParser().ReadCertificate(new CertificateHandle(ByteSegments.Latin1Bytes(recipientCert)).GetEncoded());
			else if (recipientCertFile.Length > 0) match = new X509CertificateParser().ReadCertificate(new CertificateHandle(recipientCertFile).GetEncoded());
			else if (ownCertificate != null) match = new X509CertificateParser().ReadCertificate(ownCertificate.GetEncoded());
			RecipientInformation chosen = null;
			foreach (RecipientInformation recipient in enveloped.GetRecipientInfos().GetRecipients()) {
				RecipientID id = recipient.RecipientID;
				// Recipients identified without an issuer are neither reported nor matched.
				if (id.Issuer == null) continue;
				// Serial numbers are reported in uppercase hex; for example, 255 becomes "FF".
				if (component != null) component.FireRecipientInfo(id.Issuer.ToString(), id.SerialNumber.ToString(16).ToUpper(), algorithm);
				// When several recipients match, the last one is used.
				if (match != null && id.Match(match)) chosen = recipient;
			}
			// Reporting only: nothing is decrypted.
			if (!decrypt) return null;
			if (ownCertificate == null || !ownCertificate.HasPrivateKey()) throw new EngineException(222, "No digital id was specified.");
			if (chosen == null) throw new EngineException(10285, "The message is not encrypted for the certificate " + ownCertificate.GetSubject() + ".");
			// Decryption always uses the own certificate's private key, whichever certificate was
			// matched.
			return chosen.GetContent(ownCertificate.GetPrivateKey());
		}

		private void Verify(CmsSignedData signed) {
			IStore<X509Certificate> certificates = signed.GetCertificates();
			// Signer certificates are looked up among those embedded in the message, then the
			// candidates, then the verify certificate.
			List<X509Certificate> known = new List<X509Certificate>(certificates.EnumerateMatches(null));
			foreach (CertificateHandle c in candidates) known.Add(new X509CertificateParser().ReadCertificate(c.GetEncoded()));
			if (verifyCertificate != null) known.Add(new X509CertificateParser().ReadCertificate(verifyCertificate.GetEncoded()));
			foreach (SignerInformation signer in signed.GetSignerInfos().GetSigners()) {
				if (component != null) component.FireSignerCertInfo(signer.SignerID.Issuer.ToString(), signer.SignerID.SerialNumber.ToString(16).ToUpper());
				// Without verify, signers are only reported.
				if (!verify) continue;
				X509Certificate certificate = known.Find(c => signer.SignerID.Match(c));
				if (certificate == null) throw new EngineException(201, "The signer's certificate was not found.");
				if (!signer.Verify(certificate)) throw new EngineException(196, "Unable to verify signature: the signature does not match the content.");
				// With several signers, the last one verified sets signerCertificate, chain and
				// capabilities.
				signerCertificate = new CertificateHandle(certificate.GetEncoded());
				chain = new ObjectList();
				List<X509Certificate> seen = new List<X509Certificate>();
				// Walks up by issuer name. It stops at a self-signed certificate, at an issuer not
				// among the known certificates, or at a certificate already seen, which prevents
				// endless loops.
				for (X509Certificate c = certificate; c != null && !seen.Contains(c); c = c.IssuerDN.Equivalent(c.SubjectDN) ? null : known.Find(k => k.SubjectDN.Equivalent(c.IssuerDN))) {
					seen.Add(c);
					chain.Add(new CertificateHandle(c.GetEncoded()));
				}
				// The S/MIME capabilities attribute. Only its first value is kept, as text.
				Org.BouncyCastle.Asn1.Cms.Attribute attribute = (signer.SignedAttributes == null) ? null : signer.SignedAttributes[new DerObjectIdentifier("1.2.840.113549.1.9.15")];
				if (attribute != null) capabilities = attribute.AttrValues[0].ToString();
			}
		}

		private static string AlgorithmName(string oid, Asn1Encodable parameters) {
			switch (oid) {
				case "1.2.840.113549.3.7": return "3DES";
				case "1.3.14.3.2.7": return "DES";
				case "2.16.840.1.101.3.4.1.2": return "AESCBC128";
				case "2.16.840.1.101.3.4.1.22": return "AESCBC192";
				case "2.16.840.1.101.3.4.1.42": return "AESCBC256";
				case "1.2.840.113549.3.2": {
					Asn1Sequence rc2 = parameters as Asn1Sequence;
					// Absent or malformed RC2 parameters default to version 58, which is reported
					// as 128-bit.
					int version = (rc2 != null && rc2.Count == 2) ? DerInteger.GetInstance(rc2[0]).IntValueExact : 58;
					// Version 160 names 40-bit RC2 and 120 names 64-bit. Any other version is
					// reported as 128-bit.
					return (version == 160) ? "RC2CBC40" : (version == 120) ? "RC2CBC64" : "RC2CBC128";
				}
			}
			// An unknown OID is reported as the OID itself.
			return oid;
		}
	}
}
