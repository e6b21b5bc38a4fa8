using System;
using System.Collections.Generic;
using App.Exceptions;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	/// Tests in the same xUnit collection never run in parallel. SpopSsmtpAndSnntpStartTls appends
	/// to and deletes from INBOX.
	/// </summary>
	[Collection("INBOX")]
	public class TlsTests {
		const string ServerCert = "/tmp/valronix-servers/server.pem";

		static Simap Imap(int port, SimapSSLStartModes mode) {
			Simap simap = new Simap();
			simap.MailServer = "127.0.0.1";
			simap.MailPort = port;
			simap.SSLStartMode = mode;
			simap.User = "test";
			simap.Password = "secret";
			return simap;
		}

		[Fact]
		public void SimapConnectsWithImplicitExplicitAndAutomaticTls() {
			foreach (object[] run in new object[][] {new object[] {993, SimapSSLStartModes.sslImplicit}, new object[] {143, SimapSSLStartModes.sslExplicit}, new object[] {143, SimapSSLStartModes.sslAutomatic}, new object[] {993, SimapSSLStartModes.sslAutomatic}}) {
				Simap simap = Imap((int)run[0], (SimapSSLStartModes)run[1]);
				List<string> events = new List<string>();
				simap.OnSSLServerAuthentication += (s, e) => {
					events.Add("auth " + e.CertSubject + " | " + e.CertIssuer + " | " + e.Accept);
					e.Accept = true;
				};
				simap.OnSSLStatus += (s, e) => events.Add("status " + e.Message);
				simap.OnPITrail += (s, e) => events.Add("trail " + e.Message);
				SimapEngine imap = Engines.Of<SimapEngine>(simap);
				imap.Connect();
				imap.Noop();
				Assert.Contains(" OK NOOP completed", simap.LastReply);
				// Accept is logged before the handler sets it, so " | False" shows the server
				// certificate is not trusted by default.
				Assert.Contains(events, e => e.StartsWith("auth ") && e.Contains("CN=localhost") && e.EndsWith(" | False"));
				Assert.Contains(events, e => e.StartsWith("status Negotiated SSL parameters: Protocol: TLS1.2"));
				// Only port 143 upgrades a plain connection with STARTTLS. On 993 TLS starts at
				// connect, so no STARTTLS command is sent.
				Assert.Equal((int)run[0] == 143, events.Contains("trail 1 STARTTLS"));
				Assert.Contains("CN=localhost", simap.SSLServerCert.Subject);
				imap.Logout();
			}
		}

		[Fact]
		public void AnUntrustedServerIsRefusedUnlessAccepted() {
			Simap simap = Imap(993, SimapSSLStartModes.sslImplicit);
			// With no handler and no accepted certificate, the connect must fail. The
			// CodedException is held as an EngineException.
			EngineException e = Assert.Throws<CodedException>(() => Engines.Of<SimapEngine>(simap).Connect());
			Assert.Contains("certificate verification failed", e.Message);
			Assert.False(simap.Connected);

			simap = Imap(993, SimapSSLStartModes.sslImplicit);
			simap.SSLAcceptServerCert = new Certificate(ServerCert);
			Engines.Of<SimapEngine>(simap).Connect();
			Assert.True(simap.Connected);
			Engines.Of<SimapEngine>(simap).Logout();
		}

		[Fact]
		public void SpopSsmtpAndSnntpStartTls() {
			// The body is 20000 lines of 78 bytes, 1,560,000 bytes in all, which the size check
			// below relies on.
			string large = "Subject: large\r\n\r\n" + new System.Text.StringBuilder().Insert(0, new string('x', 76) + "\r\n", 20000);
			SimapEngine imap = ImapTests.Connect(new ImapSink());
			imap.SetMailboxName("INBOX");
			imap.Select();
			imap.SetMessageBody(large);
			imap.Append();
			imap.Logout();
			foreach (int port in new int[] {995, 110}) {
				Spop spop = new Spop();
				spop.MailServer = "127.0.0.1";
				spop.MailPort = port;
				spop.SSLStartMode = SpopSSLStartModes.sslAutomatic;
				spop.SSLAcceptServerCert = new Certificate(ServerCert);
				spop.User = "test";
				spop.Password = "secret";
				MailEngine pop = Engines.Of<MailEngine>(spop);
				pop.BeginLogin();
				Assert.StartsWith("+OK", spop.LastReply);
				// The highest message number is taken as the message just appended.
				spop.MessageNumber = spop.MessageCount;
				pop.BeginRetrieve();
				Assert.True(spop.MessageText.Length > 1500000 && large.EndsWith(spop.MessageText, StringComparison.Ordinal));
				// The delete runs only on the last pass, so the 995 pass can still retrieve the
				// message.
				if (port == 110) pop.BeginDelete();
				pop.BeginQuit();
			}

			Ssmtp ssmtp = new Ssmtp();
			ssmtp.MailServer = "127.0.0.1";
			ssmtp.SSLStartMode = SsmtpSSLStartModes.sslExplicit;
			ssmtp.SSLAcceptServerCert = new Certificate(ServerCert);
			ProtocolEngine smtp = Engines.Of<ProtocolEngine>(ssmtp);
			smtp.Connect();
			smtp.SendRawCommand("NOOP");
			Assert.StartsWith("250", ssmtp.LastReply);
			smtp.Disconnect();

			Snntp snntp = new Snntp();
			snntp.NewsServer = "127.0.0.1";
			snntp.SSLStartMode = SnntpSSLStartModes.sslExplicit;
			snntp.SSLAcceptServerCert = new Certificate(ServerCert);
			NntpEngine news = Engines.Of<NntpEngine>(snntp);
			news.ListGroups();
			Assert.Contains(snntp.GroupList, g => g.Group == "local.test");
			news.Disconnect();
		}

		[Fact]
		public void PresentsAClientCertificateWhenAsked() {
			Simap simap = Imap(993, SimapSSLStartModes.sslImplicit);
			simap.SSLAcceptServerCert = new Certificate(ServerCert);
			simap.User = "nobody";
			simap.Password = "wonderland";
			// These credentials fail without a client certificate and pass below once one is
			// presented.
			Assert.Throws<EngineException>(() => Engines.Of<SimapEngine>(simap).Connect());

			simap = Imap(993, SimapSSLStartModes.sslImplicit);
			simap.SSLAcceptServerCert = new Certificate(ServerCert);
			simap.SSLCert = SmimeTests.Own("alice");
			simap.User = "nobody";
			simap.Password = "wonderland";
			Engines.Of<SimapEngine>(simap).Connect();
			Assert.True(simap.Connected);
			Engines.Of<SimapEngine>(simap).Logout();
		}
	}
}
