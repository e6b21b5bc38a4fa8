using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using App.Exceptions;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	///   Records what the IMAP engine raises, as the Simap component would.
	/// </summary>
	class ImapSink : ImapEventSink {
		/// <summary>
		/// Trail entries start with the direction: 0 for lines sent and 1 for lines received, as
		/// the tests below check.
		/// </summary>
		public List<string> Trail = new List<string>();
		public List<string> Mailboxes = new List<string>();
		public List<string> Acl = new List<string>();
		public List<string> Headers = new List<string>();
		public List<string> Errors = new List<string>();
		public List<string> Parts = new List<string>();
		public string Transferred = "";
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
		public void FireError(int errorCode, string description) { Errors.Add(errorCode + " " + description); }
		public void FirePITrail(int direction, string message) { Trail.Add(direction + " " + message); }
		public void FireStartTransfer(int direction) {}
		public void FireEndTransfer(int direction) {}
		public void FireHeader(string field, string value) { Headers.Add(field + ": " + value); }
		public void FireMailboxACL(string mailbox, string user, string rights) { Acl.Add(mailbox + " " + user + " " + rights); }
		public void FireMailboxList(string mailbox, string separator, string flags) { Mailboxes.Add(mailbox); }
		public void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size) {}
		public void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition) { Parts.Add(partId + " " + contentType + " " + filename); }
		/// <summary>
		/// Only received text is kept.
		/// </summary>
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, string text) { if (direction == 1) Transferred += text; }
	}

	public class ImapTests {
		/// <summary>
		/// Two parts: part 1 is plain text, and part 2 is a Base64 attachment holding bytes 0 1 2
		/// 3. {0} takes a unique subject.
		/// </summary>
		internal const string Multipart = "From: Ann <ann@example.com>\r\nTo: bob@example.com\r\nSubject: Report {0}\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XyZ\"\r\n\r\n--XyZ\r\nContent-Type: text/plain\r\n\r\nHello Bob.\r\n--XyZ\r\nContent-Type: application/octet-stream; name=\"data.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\nAAECAw==\r\n--XyZ--\r\n";

		internal static SimapEngine Connect(ImapSink sink, string password = "secret") {
			// Connect also logs in, so a wrong password fails here.
			SimapEngine imap = new SimapEngine(sink, new object());
			imap.SetMailServer("127.0.0.1");
			imap.SetMailPort(143);
			imap.SetUserName("test");
			imap.SetPassword(password);
			imap.Connect();
			return imap;
		}

		static string NewMailbox(SimapEngine imap) {
			// A fresh name for each run, so runs sharing the server don't collide and leftovers
			// from a failed run don't get in the way.
			string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
			imap.SetMailboxName(name);
			imap.CreateMailbox();
			return name;
		}

		[Fact]
		public void LogsInAndManagesMailboxes() {
			ImapSink sink = new ImapSink();
			SimapEngine imap = Connect(sink);
			string name = NewMailbox(imap);
			imap.Subscribe();
			imap.SetMailboxName("*");
			imap.ListMailboxes();
			Assert.Contains("INBOX", sink.Mailboxes);
			Assert.Contains(name, sink.Mailboxes);
			Assert.Contains(imap.GetMailboxEntries().ToArray(), e => ((MailboxEntry)e).GetName() == name);
			imap.ListSubscribed();
			// ListSubscribed replaces the entries listed before it, so the new mailbox must appear
			// there exactly once.
			Assert.Single(imap.GetMailboxEntries().ToArray(), e => ((MailboxEntry)e).GetName() == name);
			imap.SetMailboxName(name);
			imap.RenameMailbox(name + "x");
			imap.SetMailboxName(name + "x");
			imap.DeleteMailbox();
			// Cleared so that the next listing is checked on its own.
			sink.Mailboxes.Clear();
			imap.SetMailboxName("*");
			imap.ListMailboxes();
			Assert.DoesNotContain(name, sink.Mailboxes);
			Assert.DoesNotContain(name + "x", sink.Mailboxes);
			imap.Logout();
			Assert.False(imap.IsConnected());
			Assert.Contains(sink.Trail, t => t.StartsWith("0 ") && t.Contains("LOGIN test"));
		}

		[Fact]
		public void AppendsFetchesSearchesFlagsCopiesAndExpunges() {
			ImapSink sink = new ImapSink();
			SimapEngine imap = Connect(sink);
			string box = NewMailbox(imap);
			string subject = Guid.NewGuid().ToString("N");
			imap.Select();
			imap.SetMessageBody(string.Format(Multipart, subject));
			imap.Append();
			// Selected again so that the message count includes the appended message.
			imap.Select();
			Assert.Equal(1, imap.GetMessageCount());

			imap.SetMessageSet("1");
			imap.FetchMessageInfo();
			Assert.Equal("Ann <ann@example.com>", imap.GetMessageFrom());
			Assert.Contains("2 application/octet-stream data.bin", sink.Parts);
			imap.FetchHeaders();
			Assert.Contains(sink.Headers, h => h.StartsWith("Subject:") && h.EndsWith(" Report " + subject));
			imap.FetchText();
			Assert.Contains("Hello Bob.", imap.GetMessageBody());
			// Without part fetching, part 2 comes back still Base64-encoded; with it, the decoded
			// bytes come back.
			imap.Fetch("2");
			Assert.Equal("AAECAw==", System.Text.Encoding.ASCII.GetString(imap.GetMessageBytes()).Trim());
			imap.SetFetchPartsEnabled(true);
			imap.Fetch("2");
			Assert.Equal(new byte[] {0, 1, 2, 3}, imap.GetMessageBytes());
			imap.SetFetchPartsEnabled(false);
			// Offset 3 skips the first three characters of the encoded text: AAECAw== without AAE
			// gives ECAw==. It is reset to 0 so later fetches read whole parts.
			imap.SetPartOffset(3);
			imap.Fetch("2");
			Assert.Equal("ECAw==", System.Text.Encoding.ASCII.GetString(imap.GetMessageBytes()).Trim());
			imap.SetPartOffset(0);

			imap.Search("SUBJECT " + subject);
			Assert.Equal(1, imap.GetMessageInfoCount());
			imap.Search("SUBJECT nosuchsubject");
			Assert.Equal(0, imap.GetMessageInfoCount());

			imap.SetMessageSet("1");
			imap.AddMessageFlags("\\Flagged");
			imap.FetchMessageInfo();
			Assert.Contains("\\Flagged", imap.GetMessageFlags());
			// SetMessageFlags names the flags that UnsetMessageFlags then removes.
			imap.SetMessageFlags("\\Flagged");
			imap.UnsetMessageFlags();
			imap.FetchMessageInfo();
			Assert.DoesNotContain("\\Flagged", imap.GetMessageFlags());

			string copy = NewMailbox(imap);
			// The selected mailbox is the copy source. The name is set to the target only for the
			// copy, then set back for the deletion.
			imap.SetMailboxName(box);
			imap.Select();
			imap.SetMessageSet("1");
			imap.SetMailboxName(copy);
			imap.CopyMessages();
			imap.SetMailboxName(box);
			imap.MarkDeleted();
			// Expunge removes only messages marked deleted in the selected mailbox; the copy
			// elsewhere stays.
			imap.ExpungeMailbox();
			imap.Select();
			Assert.Equal(0, imap.GetMessageCount());
			imap.SetMailboxName(copy);
			imap.Select();
			Assert.Equal(1, imap.GetMessageCount());
			imap.Logout();
		}

		[Fact]
		public void LogsInWithEachMechanismAndIdles() {
			// Each mechanism must get through login and logout on a fresh engine.
			foreach (int mechanism in new int[] {1, 4, 5}) {
				SimapEngine imap = new SimapEngine(new ImapSink(), new object());
				imap.SetMailServer("127.0.0.1");
				imap.SetMailPort(143);
				imap.SetUserName("test");
				imap.SetPassword("secret");
				imap.SetAuthMechanism(mechanism);
				imap.Connect();
				imap.Logout();
			}
			DigestAuth digest = new DigestAuth();
			digest.ParseChallenge("realm=\"example\",nonce=\"abc\",qop=\"auth\",algorithm=md5-sess");
			Assert.EndsWith(",charset=utf-8", digest.BuildCredential("test", "secret", ""));
			ImapSink sink = new ImapSink();
			SimapEngine idle = Connect(sink);
			idle.Config("EnableIMAPIDLE=true");
			idle.SetMailboxName("INBOX");
			idle.Select();
			// IDLE blocks until DONE arrives, so DONE is sent from another thread after half a
			// second.
			System.Threading.Thread done = new System.Threading.Thread(() => {
				System.Threading.Thread.Sleep(500);
				idle.SendCommand("DONE");
			});
			done.Start();
			idle.SendCommand("IDLE");
			done.Join();
			Assert.Contains(sink.Trail, t => t.StartsWith("1 + idling"));
			Assert.Contains(sink.Trail, t => t.Contains(" OK Idle completed"));
			idle.Logout();
		}

		[Fact]
		public void ReadsTheMailboxAcl() {
			ImapSink sink = new ImapSink();
			SimapEngine imap = Connect(sink);
			imap.SetMailboxName("INBOX");
			imap.GetAcl();
			// The test user must hold at least the l (lookup) right on INBOX.
			Assert.Contains(sink.Acl, a => a.StartsWith("INBOX test ") && a.Contains("l"));
			imap.Logout();
		}

		[Fact]
		public void WrongPasswordGivesTheServersRefusal() {
			EngineException e = Assert.Throws<EngineException>(() => Connect(new ImapSink(), "wrong"));
			// A login refusal gives code 311, and the message carries the server's
			// AUTHENTICATIONFAILED response code.
			Assert.Equal(311, e.GetCode());
			Assert.Contains("AUTHENTICATIONFAILED", e.Message);
		}

		[Fact]
		public void SilentServerTimesOut() {
			// Port 0 takes a free port. The listener completes the TCP connection but never sends
			// a greeting, so Connect waits out the 1-second timeout and fails with code 201.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try {
				SimapEngine imap = new SimapEngine(new ImapSink(), new object());
				imap.SetMailServer("127.0.0.1");
				imap.SetMailPort(((IPEndPoint)listener.LocalEndpoint).Port);
				imap.SetConnectionTimeout(1);
				EngineException e = Assert.Throws<EngineException>(() => imap.Connect());
				Assert.Equal(201, e.GetCode());
				Assert.False(imap.IsConnected());
			} finally {
				// Stopped in finally so the port is released even when an assertion fails.
				listener.Stop();
			}
		}
	}
}
