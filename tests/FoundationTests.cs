using System;
using System.IO;
using App.Exceptions;
using Xunit;

namespace ValroNix.Tests {
	public class FoundationTests {
		[Fact]
		public void QuotedPrintableDecodesSoftBreaksAndHexAndRejectsBadEscapes() {
			byte[] data = ByteSegments.JP("caf=C3=A9 =\r\nend=3d");
			Assert.Equal("café end=", ByteSegments.MM(new QuotedPrintableDecoder().DecodeBlock(data, 0, data.Length), "utf-8"));
			byte[] bad = ByteSegments.JP("a=ZZb");
			Assert.Throws<EngineException>(() => new QuotedPrintableDecoder().DecodeBlock(bad, 0, bad.Length));
		}

		[Fact]
		public void Base64EncodingStreamWrapsAt76ColumnsAndRoundTrips() {
			byte[] data = new byte[100];
			for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7);
			Base64EncodingStream stream = new Base64EncodingStream(new ByteArrayStream(data));
			MemoryStream output = new MemoryStream();
			byte[] buffer = new byte[30];
			int read;
			while ((read = stream.Read(buffer)) > 0) output.Write(buffer, 0, read);
			string text = ByteSegments.Js(output.ToArray());
			Assert.Equal(76, text.IndexOf("\r\n"));
			Assert.Equal(data, Convert.FromBase64String(text.Replace("\r\n", "")));
			MessageStreamAdapter twice = new Base64EncodingStream(new Base64EncodingStream(new ByteArrayStream(ByteSegments.JP("abcd"))));
			Assert.Equal("WVdKalpBPT0=", ByteSegments.Js(MimeEngine.ReadAll(twice)));
			byte[] whole = MimeEngine.ReadAll(new SignedContentStream(new ByteArrayStream(data), ""));
			SignedContentStream bytes = new SignedContentStream(new ByteArrayStream(data), "");
			MemoryStream each = new MemoryStream();
			for (int b; (b = bytes.ReadByte()) != -1; ) each.WriteByte((byte)b);
			Assert.Equal(whole, each.ToArray());
		}

		[Fact]
		public void ByteEncoderFormats() {
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ByteSegments.x(8, ByteSegments.x(6, "abc")));
			Assert.Equal("AGEAYgA=", ByteSegments.Js(ByteSegments.EncodeBytes(1, ByteSegments.JP("\0a\0b\0"))).Substring(0, 8));
			Assert.Equal(new byte[] {0xfe, 0x01}, ByteSegments.DecodeBytes(8, ByteSegments.JP("fe01")));
			Assert.Equal(System.Text.Encoding.UTF8.GetBytes("café au lait"), ByteSegments.DecodeBytes(3, ByteSegments.JP("caf%C3%A9+au%20lait")));
			Assert.Throws<EngineException>(() => ByteSegments.DecodeBytes(1, ByteSegments.JP("ab$$")));
			ByteEncoder imap = new ByteEncoder(null, null);
			imap.d(true);
			Assert.Equal("Entw&APw-rfe &- Ordner", imap.eq("Entwürfe & Ordner"));
			Assert.Equal("Entwürfe & Ordner", imap.ep("Entw&APw-rfe &- Ordner"));
		}

		[Fact]
		public void CommandArgsParsesNamesIndexesAndValues() {
			CommandArgs set = new CommandArgs("AttachmentType[2]= text/plain ");
			Assert.True(set.b("attachmenttype"));
			Assert.False(set.i());
			Assert.Equal(2, set.GetIndex());
			Assert.Equal("text/plain", set.N());
			Assert.Equal(" text/plain ", set.C());
			Assert.True(new CommandArgs("MaxHeaders").i());
			Assert.True(new CommandArgs("X=True").H());
			Assert.False(new CommandArgs("X=0").H());
			Assert.Equal(42, new CommandArgs("X=42").j());
			Assert.Throws<EngineException>(() => new CommandArgs("X=maybe").H());
			Assert.Throws<EngineException>(() => new CommandArgs("X=ten").j());
		}

		[Fact]
		public void TokenReaderReadsQuotedStringsGroupsAndBracketedAtoms() {
			TokenReader reader = new TokenReader("* LIST (\\HasNoChildren) \"/\" \"Sent \\\"Items\\\"\"");
			Assert.Equal("*", reader.W());
			Assert.Equal("LIST", reader.W());
			Assert.Equal("(\\HasNoChildren)", reader.W());
			Assert.Equal("/", reader.W());
			Assert.Equal("Sent \"Items\"", reader.W());
			Assert.False(reader.E());
			Assert.Equal("", reader.W());

			TokenReader fetch = new TokenReader("(UID 7 BODY[HEADER.FIELDS (SUBJECT)] {12} (\"a\" \"b)\"))", true);
			Assert.Equal("UID", fetch.W());
			Assert.Equal("7", fetch.W());
			Assert.Equal("BODY[HEADER.FIELDS (SUBJECT)]", fetch.W());
			Assert.Equal("{12}", fetch.W());
			Assert.Equal("(\"a\" \"b)\")", fetch.N(false));
			Assert.Equal("\"MIXED\"", new TokenReader("\"MIXED\" x").N(true));
			TokenReader literal = new TokenReader("* 1 FETCH (BODY[HEADER] {13}\r\nSubject: )(\r\n UID 4)");
			literal.W();
			literal.W();
			literal.W();
			TokenReader items = new TokenReader(literal.W(), true);
			Assert.Equal("BODY[HEADER]", items.W());
			Assert.Equal("Subject: )(\r\n", items.W());
			Assert.Equal("UID", items.W());

			TextBuffer subtype = new TextBuffer();
			TokenReader.b("\"MIXED\"", 0, subtype);
			Assert.Equal("MIXED", subtype.GetText());
			Assert.Equal("hello world", new TokenReader("* 1 FETCH (BODY[TEXT] \"hello world\")").j());
			Assert.Equal("INBOX", TokenReader.K("INBOX", true));
			Assert.Equal("\"my \\\"box\\\"\"", TokenReader.K("my \"box\"", true));
			Assert.Equal("\"secret\"", TokenReader.K("secret", false));
		}

		[Fact]
		public void Rfc822DatesAreConvertedToLocalTime() {
			string local = MailboxNameEncoder.T("Tue, 10 Dec 2024 12:30:05 +0200 (EET)");
			DateTime expected = new DateTime(2024, 12, 10, 10, 30, 5, DateTimeKind.Utc).ToLocalTime();
			Assert.StartsWith(expected.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), local);
			Assert.Equal("not a date", MailboxNameEncoder.T("not a date"));
			Assert.Matches(@"^[A-Z][a-z]{2}, \d{2} [A-Z][a-z]{2} \d{4} \d{2}:\d{2}:\d{2} [+-]\d{4}$", MailboxNameEncoder.C());
		}

		[Fact]
		public void HeadersEncodeFoldAndDecode() {
			CharsetCodec codec = new CharsetCodec();
			Assert.Equal("Subject: =?utf-8?B?w6l0w6k=?=", codec.S("Subject: ", "été", 76));
			Assert.Equal("été et hiver", codec.DecodeHeader("=?utf-8?B?w6l0w6k=?= =?iso-8859-1?Q?_et?= hiver"));
			Assert.Equal("To: a@example.com,\r\n b@example.com", codec.FoldHeader("To: a@example.com, b@example.com", 20));
			ObjectList recipients = new ObjectList();
			HeaderAccessor.O(recipients, "\"Doe, Jane\" <jane@example.com>, bob@example.com", 0);
			HeaderAccessor.O(recipients, "cc@example.com", 1);
			HeaderAccessor.O(recipients, "bob@example.com", 0);
			Assert.Equal("bob@example.com", HeaderAccessor.R(recipients, 0));
			Assert.Equal("cc@example.com", HeaderAccessor.R(recipients, 1));
			ObjectList grown = new ObjectList();
			grown.Append("a");
			grown.Resize(2);
			Assert.Equal("[a, ]", grown.ToString());
		}

		[Fact]
		public void MessageStreamAdapterConvertsToAndFromStreams() {
			MemoryStream user = new MemoryStream();
			MessageStreamAdapter adapter = user;
			adapter.wP(ByteSegments.JP("abc"));
			Assert.Equal("abc", ByteSegments.Js(user.ToArray()));
			MemoryOutputStream memory = new MemoryOutputStream();
			Stream view = memory;
			view.Write(ByteSegments.JP("xyz"), 0, 3);
			view.Close();
			Assert.Equal("xyz", ByteSegments.Js(memory.y()));
			Assert.Same(memory, (MessageStreamAdapter)view);
		}

		[Fact]
		public void QueueFilterAcceptsOnlyQueuedFiles() {
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "a.queued"), "x");
			File.WriteAllText(Path.Combine(dir, "b.txt"), "x");
			Assert.Equal(new[] {"a.queued"}, new FileReference(dir).ListFileNames(new QueuedFileFilter()));
			Directory.Delete(dir, true);
		}
	}
}
