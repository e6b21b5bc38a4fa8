using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using App.Exceptions;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	public class SmimeTests {
		/// <summary>
		/// Directory holding the CA, user certificates and keys used by these tests.
		/// </summary>
		internal const string Certs = "/tmp/valronix-servers/certs/";

		internal static Certificate Own(string user) {
			// Loads the user's .pfx, which includes the private key, as needed to sign or decrypt.
			return new Certificate(2, Certs + user + ".pfx", "test", "*");
		}

		/// <summary>
		///   A Smime component holding a message made by another (headers and body), as a mail client would receive it.
		/// </summary>
		static Smime Received(string headers, string body, string user) {
			// With a null user no certificate is set, which is enough for Verify and Report.
			Smime smime = new Smime();
			if (user != null) smime.Certificate = Own(user);
			smime.MessageHeadersString = headers;
			smime.Message = body;
			return smime;
		}

		static string OpenSsl(string arguments, string input) {
			string file = Path.GetTempFileName();
			File.WriteAllText(file, input);
			// Puts "-in file" after the first word. For example "smime -verify ..." becomes "smime
			// -in /tmp/x -verify ...".
			return Run("openssl", arguments.Insert(arguments.IndexOf(' '), " -in " + file));
		}

		internal static string Run(string program, string arguments) {
			// iso-8859-1 maps each byte to one char, so binary output is not altered. A nonzero
			// exit fails the test with stderr in the message.
			Process process = Process.Start(new ProcessStartInfo(program, arguments) {RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, StandardOutputEncoding = System.Text.Encoding.GetEncoding("iso-8859-1")});
			string output = process.StandardOutput.ReadToEnd();
			string error = process.StandardError.ReadToEnd();
			process.WaitForExit();
			Assert.True(process.ExitCode == 0, program + " " + arguments + ": " + error);
			return output;
		}

		[Fact]
		public void SignsDetachedAndOpaqueAndVerifies() {
			foreach (bool detached in new bool[] {true, false}) {
				Smime smime = new Smime();
				smime.Certificate = Own("alice");
				smime.DetachedSignature = detached;
				smime.SigningAlgorithm = "SHA256";
				smime.Message = "Signed text.\r\n";
				Engines.Of<SecureMailer>(smime).Sign();
				// A detached signature gives multipart/signed. An opaque one gives signed-data in
				// the headers.
				Assert.Contains(detached ? "multipart/signed" : "smime-type=signed-data", smime.MessageHeadersString);
				Assert.True(smime.MessageSigned);

				List<string> signers = new List<string>();
				Smime reader = Received(smime.MessageHeadersString, smime.Message, null);
				reader.OnSignerCertInfo += (s, e) => signers.Add(e.Issuer + " " + e.SerialNumber);
				Engines.Of<SecureMailer>(reader).Verify();
				Assert.Equal("Signed text.\r\n", reader.Message);
				Assert.Contains("CN=alice", reader.SignerCert.Subject);
				Assert.Equal(new[] {reader.SignerCert.Issuer + " " + reader.SignerCert.SerialNumber}, signers);
				Assert.Contains("CN=ValroNix Test CA", signers[0]);
				// openssl reads one whole message, so a MIME-Version line, the headers, a blank
				// line and the body are joined.
				OpenSsl("smime -verify -CAfile " + Certs + "ca.pem", "MIME-Version: 1.0\r\n" + smime.MessageHeadersString + "\r\n" + smime.Message);
			}
			Smime whole = new Smime();
			whole.Certificate = Own("alice");
			// With IncludeHeaders the signed result is a whole message in Message, so openssl is
			// given Message alone.
			Engines.Of<SecureMailer>(whole).Config("IncludeHeaders=true");
			whole.Message = "Headers included.\r\n";
			Engines.Of<SecureMailer>(whole).Sign();
			Assert.Contains("Headers included.", OpenSsl("smime -verify -CAfile " + Certs + "ca.pem", whole.Message));
		}

		[Fact]
		public void EncryptsToTwoRecipientsWithEachCipher() {
			foreach (string cipher in new string[] {"3DES", "AESCBC256", "RC2CBC40"}) {
				Smime smime = new Smime();
				smime.RecipientCerts.Add(new Certificate(Certs + "alice.pem"));
				smime.RecipientCerts.Add(new Certificate(Certs + "bob.pem"));
				smime.EncryptingAlgorithm = cipher;
				smime.Message = "Secret " + cipher + ".\r\n";
				Engines.Of<SecureMailer>(smime).Encrypt();
				Assert.True(smime.MessageEncrypted);
				Smime report = Received(smime.MessageHeadersString, smime.Message, null);
				int reported = 0;
				report.OnRecipientInfo += (s, e) => reported++;
				// Report lists recipients without any certificate. Both recipients must appear.
				Engines.Of<SecureMailer>(report).Report();
				Assert.Equal(2, reported);
				foreach (string user in new string[] {"alice", "bob"}) {
					List<string> recipients = new List<string>();
					Smime reader = Received(smime.MessageHeadersString, smime.Message, user);
					reader.OnRecipientInfo += (s, e) => recipients.Add(e.SerialNumber + " " + e.EncryptionAlgorithm);
					Engines.Of<SecureMailer>(reader).Decrypt();
					Assert.Equal("Secret " + cipher + ".\r\n", reader.Message);
					Assert.Equal(2, recipients.Count);
					// The reader's own serial number must be listed with the cipher name.
					Assert.Contains(reader.Certificate.SerialNumber + " " + cipher, recipients);
				}
			}
			Smime binary = new Smime();
			binary.RecipientCerts.Add(new Certificate(Certs + "bob.pem"));
			binary.Message = "Secret in DER.\r\n";
			// With base64 turned off the body is raw DER, which starts with 0x30, the ASN.1
			// SEQUENCE tag.
			Engines.Of<SecureMailer>(binary).Config("ApplyB64Encoding=false");
			Engines.Of<SecureMailer>(binary).Encrypt();
			Assert.Contains("Content-Transfer-Encoding: binary", binary.MessageHeadersString);
			Assert.Equal(0x30, binary.MessageB[0]);
		}

		[Fact]
		public void SignsAndEncryptsThenDecryptsAndVerifies() {
			Smime smime = new Smime();
			smime.Certificate = Own("alice");
			smime.RecipientCerts.Add(new Certificate(Certs + "bob.pem"));
			smime.Message = "Both, café.\r\n";
			Engines.Of<SecureMailer>(smime).SignAndEncrypt();
			Smime reader = Received(smime.MessageHeadersString, smime.Message, "bob");
			Engines.Of<SecureMailer>(reader).DecryptAndVerify();
			Assert.Equal("Both, café.\r\n", reader.Message);
			Assert.Contains("CN=alice", reader.SignerCert.Subject);
			reader = Received(smime.MessageHeadersString, smime.Message, "bob");
			// Decrypt alone leaves the still-signed content. Altering the text must then make
			// Verify fail.
			Engines.Of<SecureMailer>(reader).Decrypt();
			Assert.True(reader.MessageSigned);
			reader = Received(reader.MessageHeadersString, reader.Message.Replace("Both,", "Bath,"), null);
			Assert.Throws<LookupException>(() => Engines.Of<SecureMailer>(reader).Verify());
			string decrypted = OpenSsl("smime -decrypt -recip " + Certs + "bob.pem -inkey " + Certs + "bob.key", "MIME-Version: 1.0\r\n" + smime.MessageHeadersString + "\r\n" + smime.Message);
			Assert.Contains("multipart/signed", decrypted);
			Assert.Contains("charset=\"iso-8859-1\"\r\nContent-Transfer-Encoding: 7bit\r\n\r\nBoth, café.", decrypted);
		}

		[Fact]
		public void ReadsWhatOpenSslProduced() {
			string signed = OpenSsl("smime -sign -signer " + Certs + "alice.pem -inkey " + Certs + "alice.key", "Content-Type: text/plain\r\n\r\nFrom openssl.\r\n");
			// openssl writes LF line ends, so they are changed to CRLF. The split keeps the
			// headers' last CRLF (split + 2) and starts the body after the blank line (split + 4).
			string encrypted = OpenSsl("smime -encrypt -aes256 " + Certs + "bob.pem", signed).Replace("\n", "\r\n");
			int split = encrypted.IndexOf("\r\n\r\n");
			Smime reader = Received(encrypted.Substring(0, split + 2), encrypted.Substring(split + 4), "bob");
			Engines.Of<SecureMailer>(reader).DecryptAndVerify();
			Assert.Equal("From openssl.", reader.Message.TrimEnd());
			Assert.Contains("CN=alice", reader.SignerCert.Subject);
		}

		[Fact]
		public void RefusesATamperedMessageAndACertificateWithoutItsKey() {
			Smime smime = new Smime();
			smime.Certificate = Own("alice");
			smime.Message = "Original.\r\n";
			Engines.Of<SecureMailer>(smime).Sign();
			Smime reader = Received(smime.MessageHeadersString, smime.Message.Replace("Original.", "Modified."), null);
			EngineException e = Assert.Throws<LookupException>(() => Engines.Of<SecureMailer>(reader).Verify());
			Assert.Equal(196, e.GetCode());
			// Cutting 100 characters after the signature part's content type leaves that part
			// incomplete.
			reader = Received(smime.MessageHeadersString, smime.Message.Remove(smime.Message.IndexOf("application/pkcs7-signature") + 100), null);
			Assert.Contains("signature part is incomplete", Assert.Throws<LookupException>(() => Engines.Of<SecureMailer>(reader).Verify()).Message);

			smime = new Smime();
			smime.RecipientCerts.Add(new Certificate(Certs + "bob.pem"));
			smime.Message = "Secret.\r\n";
			Engines.Of<SecureMailer>(smime).Encrypt();
			reader = Received(smime.MessageHeadersString, smime.Message, null);
			// An encrypted, unsigned message must be refused by Verify.
			Assert.Contains("not signed", Assert.Throws<LookupException>(() => Engines.Of<SecureMailer>(reader).Verify()).Message);
			// A certificate loaded from .pem has no private key, so decrypting must fail with the
			// asserted code.
			reader.Certificate = new Certificate(Certs + "bob.pem");
			Assert.Equal(222, Assert.Throws<EngineException>(() => Engines.Of<SecureMailer>(reader).DecryptAndVerify()).GetCode());
		}

		[Fact]
		public void PicksTheExactSubjectBeforeAPartialMatch() {
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The partial match is written to the file first. The lookup must still pick the exact
			// subject "/CN=carol" after it.
			foreach (string subject in new string[] {"/CN=carol/O=Other", "/CN=carol"}) {
				Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj " + subject + " -keyout " + dir + "/k.pem -out " + dir + "/c.pem");
				File.AppendAllText(dir + "/both.pem", File.ReadAllText(dir + "/c.pem"));
			}
			Assert.Equal("CN=carol", new Certificate(6, dir + "/both.pem", "", "CN=carol").Subject);
		}

		[Fact]
		public void SignsWithACertificateFromTheUsersSystemStore() {
			// The certificate and its key are both imported into the user's "My" store.
			// PrivateKeyAvailable confirms they were paired.
			Run("certmgr", "-add -c My " + Certs + "bob.cer");
			Run("certmgr", "-importKey -c -p test My " + Certs + "bob.pfx");
			Smime smime = new Smime();
			smime.Certificate = new Certificate(0, "My", "", "CN=bob");
			Assert.True(smime.Certificate.PrivateKeyAvailable);
			smime.Message = "From the store.\r\n";
			Engines.Of<SecureMailer>(smime).Sign();
			OpenSsl("smime -verify -CAfile " + Certs + "ca.pem", "MIME-Version: 1.0\r\n" + smime.MessageHeadersString + "\r\n" + smime.Message);
		}
	}
}
