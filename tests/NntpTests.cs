using System;
using System.Collections.Generic;
using App.Exceptions;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	///   Records what the NNTP engine raises, as the Snntp component would.
	/// </summary>
	class NntpSink : IEventSource {
		/// <summary>
		/// Only the events the tests check are recorded. The rest are no-ops.
		/// </summary>
		public List<string> Groups = new List<string>();
		public List<string> Overview = new List<string>();
		public List<string> Found = new List<string>();
		public List<string> Headers = new List<string>();
		public string Body = "";
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {}
		public void FireError(int errorCode, string description) {}
		public void FirePITrail(int direction, string message) {}
		public void FireStartTransfer(int direction) {}
		public void FireEndTransfer(int direction) {}
		public void FireHeader(string field, string value) { Headers.Add(field + ": " + value); }
		/// <summary>
		/// The trailing y or n records canPost.
		/// </summary>
		public void FireGroupList(string group, int firstArticle, int lastArticle, bool canPost) { Groups.Add(group + (canPost ? " y" : " n")); }
		/// <summary>
		/// Fields are joined with tabs because the subject contains a space. They are split back
		/// with '\t' when read.
		/// </summary>
		public void FireGroupOverview(int articleNumber, string subject, string from, string articleDate, string messageId, string references, int articleSize, int articleLines, string otherHeaders) { Overview.Add(articleNumber + "\t" + subject + "\t" + from + "\t" + messageId); }
		public void FireGroupSearch(int articleNumber, string header) { Found.Add(articleNumber + " " + header); }
		/// <summary>
		/// Only direction 1 is counted as article text. Each line arrives without its line end, so
		/// CRLF is added back when EOL is set.
		/// </summary>
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) { if (direction == 1) Body += System.Text.Encoding.ASCII.GetString(text) + (EOL ? "\r\n" : ""); }
	}

	public class NntpTests {
		internal static NntpEngine Server(NntpSink sink) {
			NntpEngine news = new NntpEngine(sink, new object());
			news.SetNewsServer("127.0.0.1");
			news.SetNewsPort(119);
			return news;
		}

		[Fact]
		public void ListsGroupsAndNewGroups() {
			NntpSink sink = new NntpSink();
			NntpEngine news = Server(sink);
			news.ListGroups();
			Assert.Contains("local.test y", sink.Groups);
			Assert.Contains("local.general y", sink.Groups);
			Assert.Equal(sink.Groups.Count, news.GetGroups().Size());
			sink.Groups.Clear();
			// Only local.new may be reported as created after this date.
			news.SetNewGroupsDate("20000101 000000");
			news.ListNewGroups();
			Assert.Equal(new[] {"local.new y"}, sink.Groups);
			news.Disconnect();
		}

		[Fact]
		public void PostsAndReadsBackArticles() {
			NntpSink sink = new NntpSink();
			NntpEngine news = Server(sink);
			string subject = "Test " + Guid.NewGuid().ToString("N");
			news.SetCurrentGroup("local.test");
			news.SetFrom("Ann <ann@example.com>");
			news.SetSubject(subject);
			news.SetExtraHeaders("X-Test: yes");
			// The second line starts with a dot. It must come back with a single dot, with one
			// extra CRLF at the end of the body.
			news.SetBodyText("First line.\r\n.starts with a dot\r\n");
			news.Post();

			// The group is selected again after posting, and GetLastArticle is then read to get
			// the new article's number.
			news.SetCurrentGroup("local.test");
			int number = news.GetLastArticle();
			news.SetOverviewRange(number + "-" + number);
			news.GetOverview();
			string[] fields = sink.Overview[0].Split('\t');
			Assert.Equal(number.ToString(), fields[0]);
			Assert.Equal(subject, fields[1]);
			Assert.Equal("Ann <ann@example.com>", fields[2]);
			string messageId = fields[3];
			Assert.Equal(messageId, ((OverviewEntry)news.GetOverviews().ItemAt(0)).GetMessageId());

			news.SetArticleId(number.ToString());
			news.GetArticle();
			Assert.Equal(subject, news.GetSubject());
			Assert.Contains("X-Test: yes", sink.Headers);
			Assert.Equal("First line.\r\n.starts with a dot\r\n\r\n", news.GetBodyText());

			sink.Headers.Clear();
			// The same article is fetched by message id here, having been fetched by number above.
			news.SetArticleId(messageId);
			news.GetHead();
			Assert.Contains(sink.Headers, h => h == "Message-ID: " + messageId);
			sink.Body = "";
			news.GetBody();
			Assert.Equal("First line.\r\n.starts with a dot\r\n\r\n", sink.Body);

			news.SetXpatHeader("Subject");
			news.SetXpatRange("1-");
			// Substring(5) drops "Test ", leaving the GUID. The pattern and the open range "1-"
			// then match only this article.
			news.SetXpatPattern("*" + subject.Substring(5) + "*");
			news.GetXpatHeaders();
			Assert.Equal(new[] {number + " " + subject}, sink.Found);
			news.SetCurrentGroup("local.test");
			news.SetFrom("Ann <ann@example.com>");
			news.SetSubject(subject);
			// This time the very first body line starts with a dot. It is read through a second
			// engine, so the result does not rest on the poster's state.
			news.SetBodyText(".Dot first.\r\n");
			news.Post();
			news.SetCurrentGroup("local.test");
			NntpSink fresh = new NntpSink();
			NntpEngine reader = Server(fresh);
			reader.SetCurrentGroup("local.test");
			reader.SetArticleId(news.GetLastArticle().ToString());
			reader.GetBody();
			Assert.Equal(".Dot first.\r\n\r\n", fresh.Body);
			reader.Disconnect();
			news.Disconnect();
		}

		[Fact]
		public void PostWithoutSubjectIsRefused() {
			NntpEngine news = Server(new NntpSink());
			news.SetFrom("ann@example.com");
			// No subject is set, so Post must fail with the asserted code.
			news.SetNewsgroups("local.test");
			EngineException e = Assert.Throws<EngineException>(() => news.Post());
			Assert.Equal(185, e.GetCode());
		}
	}
}
