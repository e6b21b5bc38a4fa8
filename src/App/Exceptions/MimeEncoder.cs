using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace App.Exceptions {
	/// <summary>
	///   Produces S/MIME: signs (detached multipart/signed or opaque signed-data), envelopes to the
	///   recipients, or both (sign, then envelope the signed entity); GetHeaders() gives the outer headers.
	/// </summary>
	internal sealed class MimeEncoder {
		private string cipherOid = "1.2.840.113549.3.7";
		private int keySize = 0;
		private ObjectList recipients = new ObjectList();
		private bool skipBase64 = false;
		private CertificateHandle signer;
		private CertificateHandle secondSigner;
		private bool detached = true;
		private bool signedAttributes = true;
		private string digestOid = "1.3.14.3.2.26";
		private bool includeCertificate = true;
		private bool includeChain = false;
		private string headers = "";

		/// <summary>
		/// These arrays are parallel: DigestOids[i] is hashed as DigestNames[i]. The code passed on
		/// is i + 1, so 0 means the OID is not listed.
		/// </summary>
		private static readonly string[] DigestOids = {"1.3.14.3.2.26", "1.2.840.113549.2.5", "2.16.840.1.101.3.4.2.4", "2.16.840.1.101.3.4.2.1", "2.16.840.1.101.3.4.2.2", "2.16.840.1.101.3.4.2.3"};
		private static readonly string[] DigestNames = {"sha1", "md5", "sha-224", "sha-256", "sha-384", "sha-512"};

		internal MimeEncoder(object syncRoot) {
		}

		public void SetCipher(string oid, int size) {
			if (oid != null && oid.Length > 0) cipherOid = oid;
			keySize = size;
		}

		public void SetRecipients(ObjectList list) {
			recipients = list;
		}

		public void SetSkipBase64(bool value) {
			skipBase64 = value;
		}

		public void SetSigner(CertificateHandle certificate) {
			signer = certificate;
		}

		public void SetSecondSigner(CertificateHandle certificate) {
			secondSigner = certificate;
		}

		public void SetDetached(bool value) {
			detached = value;
		}

		public void SetSignedAttributes(bool value) {
			signedAttributes = value;
		}

		public void SetDigestOid(string oid) {
			if (oid != null && oid.Length > 0) digestOid = oid;
		}

		public void SetIncludeCertificate(bool value) {
			includeCertificate = value;
		}

		public void SetIncludeChain(bool value) {
			includeChain = value;
		}

		public string GetHeaders() {
			// Ends with the blank line, so the result can go straight before the body. With no
			// S/MIME applied it is just CRLF.
			return headers + "\r\n";
		}

		/// <summary>
		///   The body of the S/MIME message made from the internal headers, a blank line and the input body.
		/// </summary>
		public MessageStreamAdapter Encode(MessageStreamAdapter input, bool encrypt, bool compress, bool sign, string internalHeaders, bool base64Output, int flags) {
			// internalHeaders should end in CRLF, and the CRLF added here is the blank line. Only
			// the body has its line breaks normalized to CRLF.
			ByteBuffer entity = new ByteBuffer().Append(ByteSegments.Latin1Bytes(internalHeaders + "\r\n"));
			entity.Append(BufferHelper.NormalizeLineBreaks(new ByteBuffer().SetBytes(MimeEngine.ReadAll(input))).ToArray());
			// Compression returns at once, so sign and encrypt are ignored when compress is set.
			if (compress) {
				headers = "MIME-Version: 1.0\r\n" + Pkcs7Headers("compressed-data", "smime.p7z");
				MessageStreamAdapter compressed = new SignedContentStream(new ByteArrayStream(entity.ToArray()), "");
				return skipBase64 ? compressed : new Base64EncodingStream(compressed);
			}
			if (sign) {
				// Signing needs the signer's private key.
				if (signer == null || !signer.HasPrivateKey()) throw new EngineException(222, "No digital id was specified.");
				int code = Array.IndexOf(DigestOids, digestOid) + 1;
				if (code == 0) throw new EngineException(194, "Unrecognized hash algorithm.");
				MessageStreamAdapter signedBody;
				string signedType;
				if (detached) {
					string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
					// The entity is hashed as SignatureMimePartStream reads it, using the same
					// name that goes into micalg.
					InnerStream inner = new InnerStream(new ByteArrayStream(entity.ToArray()), DigestNames[code - 1]);
					signedBody = new SignatureMimePartStream(inner, boundary, skipBase64, signedAttributes, includeCertificate, includeChain, code, signer, secondSigner);
					signedType = "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + DigestNames[code - 1] + "; boundary=\"" + boundary + "\"\r\n";
				} else {
					// Opaque output is binary when skipBase64 is set or base64Output is false. The
					// detached and enveloped forms follow skipBase64 only.
					signedBody = Output(SignOpaque(entity.ToArray()), skipBase64 || !base64Output);
					signedType = Pkcs7Headers("signed-data", "smime.p7m");
				}
				if (!encrypt) {
					headers = "MIME-Version: 1.0\r\n" + signedType;
					return signedBody;
				}
				// Sign, then encrypt: the signed body with its own Content-Type lines and a blank
				// line becomes the entity to envelope.
				entity = new ByteBuffer().Append(ByteSegments.Latin1Bytes(signedType + "\r\n")).Append(MimeEngine.ReadAll(signedBody));
			}
			if (encrypt) {
				headers = "MIME-Version: 1.0\r\n" + Pkcs7Headers("enveloped-data", "smime.p7m");
				return Output(Envelope(entity.ToArray()), skipBase64);
			}
			// With neither signing nor encryption there are no outer headers, and the entity keeps
			// its internal headers.
			headers = "";
			return new ByteArrayStream(entity.ToArray());
		}

		private string Pkcs7Headers(string smimeType, string fileName) {
			return "Content-Type: application/pkcs7-mime; smime-type=" + smimeType + "; name=\"" + fileName + "\"\r\n" +
				"Content-Transfer-Encoding: " + (skipBase64 ? "binary" : "base64") + "\r\n" +
				"Content-Disposition: attachment; filename=\"" + fileName + "\"\r\n";
		}

		private static MessageStreamAdapter Output(byte[] der, bool binary) {
			return new ByteArrayStream(binary ? der : ByteSegments.ToBase64(der, 0, der.Length, true));
		}

		private byte[] SignOpaque(byte[] entity) {
			try {
				CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
				// The second signer is optional, and both sign with the same digest.
				foreach (CertificateHandle handle in new CertificateHandle[] {signer, secondSigner}) {
					if (handle == null) continue;
					X509Certificate certificate = new X509CertificateParser().ReadCertificate(handle.GetEncoded());
					if (signedAttributes) generator.AddSigner(handle.GetPrivateKey(), certificate, digestOid);
					else generator.AddSigner(handle.GetPrivateKey(), certificate, digestOid, (Org.BouncyCastle.Asn1.Cms.AttributeTable)null, null);
					if (includeCertificate) {
						List<X509Certificate> certificates = new List<X509Certificate>();
						// Each signer adds its own certificate, or its whole chain when
						// includeChain is set.
						foreach (CertificateHandle c in includeChain ? handle.GetChain() : new CertificateHandle[] {handle}) certificates.Add(new X509CertificateParser().ReadCertificate(c.GetEncoded()));
						generator.AddCertificates(CollectionUtilities.CreateStore(certificates));
					}
				}
				// true encapsulates the content inside the signed-data, as the opaque form needs.
				return generator.Generate(new CmsProcessableByteArray(entity), true).GetEncoded();
			} catch (Exception e) {
				// EngineExceptions keep their code. Any other failure becomes 220 with its
				// description.
				if (e is EngineException) throw;
				throw new EngineException(220, "Unable to sign: " + EngineException.Describe(e, true));
			}
		}

		private byte[] Envelope(byte[] entity) {
			int count = 0;
			try {
				CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
				foreach (CertificateHandle recipient in recipients) {
					// Recipients without a certificate are skipped, and 199 is thrown only when
					// none is left.
					if (recipient.GetPem().Length == 0) continue;
					generator.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(recipient.GetEncoded()));
					count++;
				}
				if (count == 0) throw new EngineException(199, "An encryption certificate was not specified.");
				CmsProcessableByteArray content = new CmsProcessableByteArray(entity);
				// A keySize of 0 uses the cipher's default key size.
				return ((keySize > 0) ? generator.Generate(content, cipherOid, keySize) : generator.Generate(content, cipherOid)).GetEncoded();
			} catch (Exception e) {
				if (e is EngineException) throw;
				throw new EngineException(220, "Unable to encrypt: " + EngineException.Describe(e, true));
			}
		}
	}
}
