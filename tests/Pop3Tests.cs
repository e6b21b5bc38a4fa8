using System;
using System.Collections.Generic;
using App.Exceptions;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	///   Records what the POP3 engine raises, as the Spop component would.
	/// </summary>
	class Pop3Sink : IEventRaiser {
		/// <summary>
		/// Only the events the tests check are recorded. The rest are no-ops.
		/// </summary>
		public List<string> Listing = new List<string>();
		public List<string> Headers = new List<string>();
		public string Text = "";
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
		public void FireError(int errorCode, string description) {}
		public void FirePITrail(int direction, string message) {}
		public void FireStartTransfer(int direction) {}
		public void FireEndTransfer(int direction) {}
		public void FireHeader(string field, string value) { Headers.Add(field + ": " + value); }
		public void FireMessageList(int messageNumber, string messageUID, int messageSize) { Listing.Add(messageNumber + " " + messageUID + " " + messageSize); }
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) { Text += System.Text.Encoding.ASCII.GetString(text) + (EOL ? "\r\n" : ""); }
	}

	/// <summary>
	/// xUnit runs tests in one collection one at a time. The message counts asserted here would
	/// shift if another test changed INBOX meanwhile.
	/// </summary>
	[Collection("INBOX")]
	public class Pop3Tests {
		static MailEngine Login(Pop3Sink sink, int mechanism, string password = "secret") {
			MailEngine pop = new MailEngine(sink, new object());
			pop.SetMailServer("127.0.0.1");
			pop.SetMailPort(110);
			pop.SetUserName("test");
			pop.SetPassword(password);
			pop.SetAuthMechanism(mechanism);
			pop.BeginLogin();
			return pop;
		}

		/// <summary>
		/// POP3 cannot add messages, so the test message is put into INBOX with IMAP APPEND.
		/// </summary>
		static void Deliver(string subject) {
			SimapEngine imap = ImapTests.Connect(new ImapSink());
			imap.SetMailboxName("INBOX");
			imap.Select();
			imap.SetMessageBody("From: ann@example.com\r\nSubject: " + subject + "\r\n\r\nline one\r\n.dotted line\r\nline three\r\n");
			imap.Append();
			imap.Logout();
		}

		/// <summary>
		/// Scans from the highest number down, reading only the top headers of each message.
		/// Returns 0 when no message has the subject.
		/// </summary>
		static int Find(MailEngine pop, Pop3Sink sink, string subject) {
			for (int n = pop.GetMessageCount(); n > 0; n--) {
				sink.Headers.Clear();
				pop.SetMessageNumber(n);
				pop.BeginRetrieveTop();
				if (sink.Headers.Contains("Subject: " + subject)) return n;
			}
			return 0;
		}

		[Fact]
		public void LogsInListsRetrievesDeletesAndResets() {
			string subject = Guid.NewGuid().ToString("N");
			Deliver(subject);
			// Every listed mechanism must log in and see the mailbox.
			foreach (int mechanism in new int[] {3, 4, 1, 5}) {
				MailEngine other = Login(new Pop3Sink(), mechanism);
				Assert.True(other.GetMessageCount() > 0);
				other.BeginQuit();
			}
			Pop3Sink sink = new Pop3Sink();
			MailEngine pop = Login(sink, 0);
			int count = pop.GetMessageCount();
			pop.BeginList();
			Assert.Equal(count, sink.Listing.Count);
			// LIST gives no UID, so the entry for message 1 has an empty middle field ("1  size")
			// and a size above zero.
			Assert.Contains(sink.Listing, l => l.StartsWith("1  ") && int.Parse(l.Split(' ')[2]) > 0);
			sink.Listing.Clear();
			pop.BeginUidl();
			Assert.Equal(count, sink.Listing.Count);
			// UIDL gives a UID and reports size 0.
			Assert.Matches(@"^1 \S+ 0$", sink.Listing[0]);

			int number = Find(pop, sink, subject);
			Assert.NotEqual(0, number);
			// Reading top headers must not raise any text through the transfer events.
			Assert.Equal("", sink.Text);
			// A top line count of 1 returns only the first body line, and 0 returns the whole
			// body. The dot-started line comes back with a single dot.
			pop.SetTopLineCount(1);
			pop.BeginRetrieve();
			Assert.Equal("line one\r\n", sink.Text);
			sink.Text = "";
			pop.SetTopLineCount(0);
			pop.BeginRetrieve();
			Assert.Equal("line one\r\n.dotted line\r\nline three\r\n", sink.Text);
			Assert.Equal(subject, pop.GetSubject());

			// Delete only marks the message, and the count drops within the session. Reset before
			// quit undoes it. A delete followed by quit removes it for the next login.
			pop.SetMessageNumber(number);
			pop.BeginDelete();
			Assert.Equal(count - 1, pop.GetMessageCount());
			pop.BeginReset();
			pop.BeginQuit();
			pop = Login(sink, 0);
			Assert.Equal(count, pop.GetMessageCount());
			pop.SetMessageNumber(Find(pop, sink, subject));
			pop.BeginDelete();
			pop.BeginQuit();
			pop = Login(sink, 0);
			Assert.Equal(count - 1, pop.GetMessageCount());
			pop.BeginQuit();
		}

		[Fact]
		public void WrongPasswordIsRefused() {
			EngineException e = Assert.Throws<EngineException>(() => Login(new Pop3Sink(), 0, "wrong"));
			Assert.Equal(171, e.GetCode());
			Assert.StartsWith("POP protocol error. -ERR", e.Message);
		}
	}
}
