using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Exceptions;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	///   Records what the SMTP engine raises, as the Ssmtp component would.
	/// </summary>
	class SmtpSink : IMailConfigurable {
		public List<string> Expanded = new List<string>();
		public List<string> Trail = new List<string>();
		public List<string> Errors = new List<string>();
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
		public void FireError(int errorCode, string description) { Errors.Add(errorCode + " " + description); }
		/// <summary>
		/// Trail entries are prefixed with the direction, which the asserts match as "0 ".
		/// </summary>
		public void FirePITrail(int direction, string message) { Trail.Add(direction + " " + message); }
		public void FireStartTransfer(int direction) {}
		public void FireEndTransfer(int direction) {}
		public void FireExpand(string address) { Expanded.Add(address); }
		public void FireTransfer(int direction, long bytesTransferred, int percentDone) {}
	}

	public class SmtpTests {
		/// <summary>
		/// Directory where the test server saves each received message as a file.
		/// </summary>
		internal const string Received = "/tmp/valronix-servers/smtp";

		internal static ProtocolEngine Server(SmtpSink sink) {
			ProtocolEngine smtp = new ProtocolEngine(sink, new object());
			smtp.SetMailServer("127.0.0.1");
			smtp.SetMailPort(25);
			return smtp;
		}

		/// <summary>
		///   The message the server saved whose text holds the marker.
		/// </summary>
		internal static string ReceivedWith(string marker) {
			return Directory.GetFiles(Received).Select(File.ReadAllText).Single(m => m.Contains(marker));
		}

		[Fact]
		public void SendsWithRecipientsAndHeadersAfterAuth() {
			// Mechanism 0 must show AUTH LOGIN in the trail. Mechanism 4 must show AUTH PLAIN with
			// the credentials in the command.
			foreach (int mechanism in new int[] {0, 4}) {
				SmtpSink sink = new SmtpSink();
				ProtocolEngine smtp = Server(sink);
				string subject = Guid.NewGuid().ToString("N");
				smtp.SetAuthMechanism(mechanism);
				smtp.SetUserName("test");
				smtp.SetPassword("secret");
				smtp.SetFromAddress("Zoë <ann@example.com>");
				smtp.SetToAddress("Bob <bob@example.com>, carl@example.com");
				smtp.SetCcAddress("dave@example.com");
				smtp.SetBccAddress("hidden@example.com");
				smtp.SetSubject(subject);
				smtp.SetImportance(1);
				smtp.SetPriority(2);
				smtp.SetSensitivity(3);
				smtp.SetMessageText("Grüße.\r\n.leading dot\r\n");
				smtp.Send();
				Assert.Contains(mechanism == 0 ? "0 AUTH LOGIN" : "0 AUTH PLAIN AHRlc3QAc2VjcmV0", sink.Trail);

				string message = ReceivedWith(subject);
				Assert.Contains("X-Envelope-From: ann@example.com\r\n", message);
				// The envelope lists every recipient, Bcc included. Nothing after this line may
				// name the Bcc address.
				Assert.Contains("X-Envelope-To: bob@example.com, carl@example.com, dave@example.com, hidden@example.com\r\n", message);
				Assert.Contains("To: Bob <bob@example.com>, carl@example.com\r\n", message);
				Assert.Contains("Cc: dave@example.com\r\n", message);
				Assert.DoesNotContain("hidden@example.com", message.Substring(message.IndexOf("\r\n", message.IndexOf("X-Envelope-To"))));
				// Importance 1 gives High, Priority 2 gives Urgent and Sensitivity 3 gives
				// Company-Confidential. The Priority line is removed first, so only it may sit
				// between the other two.
				Assert.Contains("Importance: High\r\nSensitivity: Company-Confidential\r\n", message.Replace("Priority: Urgent\r\n", ""));
				Assert.Contains("Priority: Urgent\r\n", message);
				// The Message-Id is hex and ends in @example.com, the domain of the From address.
				Assert.Matches(@"Message-Id: <[0-9a-f]+@example\.com>", message);
				// The non-ASCII display name must be sent as an encoded word, with the body
				// declared utf-8.
				Assert.Contains("From: =?utf-8?B?Wm/Dqw==?= <ann@example.com>\r\nContent-Type: text/plain; charset=utf-8\r\n", message);
				// The dot-started line comes back with a single dot, and the body gains one CRLF.
				Assert.EndsWith("\r\n\r\nGrüße.\r\n.leading dot\r\n\r\n", message);
			}
		}

		[Fact]
		public void WrongPasswordIsRefused() {
			ProtocolEngine smtp = Server(new SmtpSink());
			smtp.SetUserName("test");
			smtp.SetPassword("wrong");
			EngineException e = Assert.Throws<EngineException>(() => smtp.Connect());
			// The refusal gives the asserted code, with the server's 535 reply in the message.
			Assert.Equal(161, e.GetCode());
			Assert.Contains("535", e.Message);
		}

		[Fact]
		public void VerifiesExpandsAndSendsRawCommands() {
			SmtpSink sink = new SmtpSink();
			ProtocolEngine smtp = Server(sink);
			smtp.Connect();
			smtp.VerifyAddress("bob@example.com");
			// The last reply keeps the whole server line, reply code included.
			Assert.Equal("250 Test User <bob@example.com>", smtp.GetLastReply());
			smtp.ExpandAddress("team");
			Assert.Equal(new[] {"Ann <ann@example.com>", "Bob <bob@example.com>"}, sink.Expanded);
			smtp.SendRawCommand("NOOP");
			Assert.StartsWith("250", smtp.GetLastReply());
			smtp.Disconnect();
		}

		[Fact]
		public void QueuesMessagesAndSendsTheQueue() {
			string queue = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(queue);
			string[] subjects = {Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N")};
			foreach (string subject in subjects) {
				ProtocolEngine smtp = Server(new SmtpSink());
				smtp.SetMessageBytes(ByteSegments.Latin1Bytes("An earlier message\r\n"));
				// Reset must drop the bytes set just before. Otherwise "An earlier message" would
				// be queued instead of the text checked below.
				smtp.Reset();
				smtp.SetFromAddress("ann@example.com");
				smtp.SetToAddress("bob@example.com");
				smtp.SetSubject(subject);
				// One message is queued from text and the other from a stream. Both must arrive
				// intact.
				if (subject == subjects[0]) smtp.SetMessageText("Queued " + subject + "\r\n");
				else smtp.AttachStream(new MemoryStream(ByteSegments.Latin1Bytes("Queued " + subject + "\r\n")));
				Assert.EndsWith(".queued", smtp.EnqueueMessage(queue));
			}
			Assert.Equal(2, Directory.GetFiles(queue, "*.queued").Length);
			Server(new SmtpSink()).SendQueuedFiles(queue);
			// Sending the queue must remove every queued file.
			Assert.Empty(Directory.GetFiles(queue));
			foreach (string subject in subjects) Assert.Contains("\r\n\r\nQueued " + subject + "\r\n", ReceivedWith(subject));
		}

		[Fact]
		public void RefusedRecipientGivesTheServersError() {
			SmtpSink sink = new SmtpSink();
			ProtocolEngine smtp = Server(sink);
			smtp.SetFromAddress("ann@example.com");
			smtp.SetToAddress("refused@example.com");
			smtp.SetMessageText("x");
			EngineException e = Assert.Throws<EngineException>(() => smtp.Send());
			Assert.Equal(161, e.GetCode());
			// The server's refusal text is carried in the exception message.
			Assert.Contains("550 5.1.1 <refused@example.com>", e.Message);
		}
	}
}
