using System;
using System.Collections.Generic;
using App.Exceptions;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	///   The components built and set through their public properties, their actions run on the engines they
	///   created (behind the licence check); events and list properties are read from the components.
	/// </summary>
	[Collection("INBOX")]
	public class ComponentTests {
		/// <summary>
		/// Every Simap test logs in as the same user on the local server, so tests that share INBOX
		/// run in one collection.
		/// </summary>
		static Simap NewSimap() {
			Simap simap = new Simap();
			simap.MailServer = "127.0.0.1";
			simap.User = "test";
			simap.Password = "secret";
			return simap;
		}

		[Fact]
		public void SimapRaisesEventsAndFillsItsLists() {
			Simap simap = NewSimap();
			List<string> events = new List<string>();
			simap.OnConnectionStatus += (s, e) => events.Add("status " + e.ConnectionEvent);
			simap.OnPITrail += (s, e) => events.Add("trail " + e.Direction);
			simap.OnMailboxList += (s, e) => events.Add("mailbox " + e.Mailbox + " " + e.Charset);
			// Actions go to the engine because the component's own methods throw the licence error
			// (see the last test). The component's properties and events still see the results.
			SimapEngine imap = Engines.Of<SimapEngine>(simap);
			// The charset set here is the one the mailbox event reports, which is why iso-8859-1
			// is asserted below.
			imap.Config("Charset=iso-8859-1");
			imap.Connect();
			Assert.True(simap.Connected);
			simap.Mailbox = "*";
			imap.ListMailboxes();
			Assert.Contains("mailbox INBOX iso-8859-1", events);
			Assert.Contains("status RemoteHostConnected", events);
			Assert.Contains(simap.MailboxList, m => m.Name == "INBOX" && m.Delimiter == "/");
			imap.Logout();
			Assert.False(simap.Connected);
		}

		[Fact]
		public void SignedAndEncryptedMailTravelsFromSsmtpToSimapAndSpop() {
			string subject = Guid.NewGuid().ToString("N");
			Ssmtp ssmtp = new Ssmtp();
			ssmtp.MailServer = "127.0.0.1";
			ssmtp.From = "alice@example.com";
			ssmtp.SendTo = "test@example.com";
			ssmtp.Subject = subject;
			ssmtp.MessageText = "Top secret.\r\n";
			ssmtp.Certificate = SmimeTests.Own("alice");
			ProtocolEngine smtp = Engines.Of<ProtocolEngine>(ssmtp);
			smtp.AddRecipientCert(new Certificate(SmimeTests.Certs + "bob.pem").EncodedB);
			smtp.SignAndEncrypt();
			Assert.Contains("smime-type=enveloped-data", ssmtp.OtherHeaders);
			int transfers = 0;
			ssmtp.OnTransfer += (s, e) => transfers++;
			smtp.Send();
			Assert.True(transfers > 0);

			string received = SmtpTests.ReceivedWith(subject);
			SimapEngine deliver = ImapTests.Connect(new ImapSink());
			deliver.SetMailboxName("INBOX");
			deliver.Select();
			// Drops everything up to and including the line holding X-Envelope-To, so the stored
			// message starts with the mail's own headers.
			deliver.SetMessageBody(received.Substring(received.IndexOf("\r\n", received.IndexOf("X-Envelope-To")) + 2));
			deliver.Append();
			deliver.Logout();

			Simap simap = NewSimap();
			simap.Certificate = SmimeTests.Own("bob");
			SimapEngine imap = Engines.Of<SimapEngine>(simap);
			imap.Connect();
			simap.Mailbox = "INBOX";
			imap.Select();
			// In UID mode MessageInfo[0].MessageId is a UID, and the message set then takes it as
			// one.
			simap.UIDMode = true;
			imap.Search("SUBJECT " + subject);
			simap.MessageSet = simap.MessageInfo[0].MessageId;
			imap.FetchHeaders();
			imap.FetchText();
			Assert.True(simap.MessageEncrypted, simap.MessageHeadersString);
			imap.DecryptAndVerifySignature();
			Assert.Equal("Top secret.", simap.MessageText.Trim());
			Assert.Contains("CN=alice", simap.SignerCert.Subject);
			imap.Logout();

			Spop spop = new Spop();
			spop.MailServer = "127.0.0.1";
			spop.User = "test";
			spop.Password = "secret";
			spop.Certificate = SmimeTests.Own("bob");
			MailEngine pop = Engines.Of<MailEngine>(spop);
			pop.BeginLogin();
			// Walks down from the newest message until the subject matches. If none matches, n
			// reaches 0 and the checks below run on message 1.
			for (int n = spop.MessageCount; n > 0 && spop.MessageSubject != subject; n--) {
				spop.MessageNumber = n;
				pop.BeginRetrieve();
			}
			Assert.True(spop.MessageEncrypted);
			pop.DecryptAndVerify();
			Assert.Equal("Top secret.", spop.MessageText.Trim());
			Assert.Contains("CN=alice", spop.SignerCert.Subject);
			// Retrieves the same message again so that Decrypt runs on the still-encrypted text.
			// Decrypt alone leaves the signature unchecked: MessageSigned is set but SignerCert
			// stays null.
			pop.BeginRetrieve();
			pop.Decrypt();
			Assert.True(spop.MessageSigned);
			Assert.Null(spop.SignerCert);
			pop.BeginQuit();
		}

		[Fact]
		public void SnntpPostsASignedArticleAndVerifiesIt() {
			string subject = "Signed " + Guid.NewGuid().ToString("N");
			Snntp snntp = new Snntp();
			snntp.NewsServer = "127.0.0.1";
			snntp.Newsgroups = "local.test";
			snntp.ArticleFrom = "alice@example.com";
			snntp.ArticleSubject = subject;
			snntp.ArticleText = "Signed article.\r\n";
			snntp.Certificate = SmimeTests.Own("alice");
			NntpEngine news = Engines.Of<NntpEngine>(snntp);
			news.Sign();
			news.Post();

			Snntp reader = new Snntp();
			reader.NewsServer = "127.0.0.1";
			NntpEngine read = Engines.Of<NntpEngine>(reader);
			reader.CurrentGroup = "local.test";
			// Takes the group's last article number, expected to be the article just posted.
			reader.CurrentArticle = reader.LastArticle.ToString();
			read.GetArticle();
			Assert.Equal(subject, reader.ArticleSubject);
			read.VerifySignature();
			Assert.Equal("Signed article.", reader.ArticleText.Trim());
			// Verification replaces the multipart/signed wrapper with the signed content, so the
			// headers no longer name it.
			Assert.DoesNotContain("multipart/signed", reader.ArticleHeaders);
			Assert.Contains("CN=alice", reader.SignerCert.Subject);
			read.Disconnect();
		}

		[Fact]
		public void PublicMethodsRefuseWithTheLicenceError() {
			// With no key installed, each component method fails the licence check with
			// EngineException before any connection is made.
			Assert.Throws<EngineException>(() => NewSimap().Connect());
			Assert.Throws<EngineException>(() => new Spop().Connect());
			Assert.Throws<EngineException>(() => new Ssmtp().Send());
			Assert.Throws<EngineException>(() => new Snntp().ListGroups());
		}
	}
}
