using System;
using System.IO;
using App.Exceptions;
using Xunit;

namespace ValroNix.Tests {
	public class FoundationTests {
		[Fact]
		public void QuotedPrintableDecodesSoftBreaksAndHexAndRejectsBadEscapes() {
			// =C3=A9 is é in UTF-8. A = before CRLF is a soft break removed along with the line
			// end, and =3d gives '='.
			byte[] data = ByteSegments.Latin1Bytes("caf=C3=A9 =\r\nend=3d");
			Assert.Equal("café end=", ByteSegments.Decode(new QuotedPrintableDecoder().DecodeBlock(data, 0, data.Length), "utf-8"));
			// ZZ is not a hex pair, so the decoder throws rather than passing it through.
			byte[] bad = ByteSegments.Latin1Bytes("a=ZZb");
			Assert.Throws<EngineException>(() => new QuotedPrintableDecoder().DecodeBlock(bad, 0, bad.Length));
		}

		[Fact]
		public void Base64EncodingStreamWrapsAt76ColumnsAndRoundTrips() {
			// 100 bytes give 136 Base64 characters, so the output needs exactly one break, after
			// column 76.
			byte[] data = new byte[100];
			for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7);
			Base64EncodingStream stream = new Base64EncodingStream(new ByteArrayStream(data));
			MemoryStream output = new MemoryStream();
			// A 30-byte buffer is shorter than a line, so reads end mid-line and the wrapping must
			// carry across calls.
			byte[] buffer = new byte[30];
			int read;
			while ((read = stream.Read(buffer)) > 0) output.Write(buffer, 0, read);
			string text = ByteSegments.Latin1String(output.ToArray());
			Assert.Equal(76, text.IndexOf("\r\n"));
			Assert.Equal(data, Convert.FromBase64String(text.Replace("\r\n", "")));
			// Encoding twice: abcd gives YWJjZA==, and that in turn gives WVdKalpBPT0=.
			MessageStreamAdapter twice = new Base64EncodingStream(new Base64EncodingStream(new ByteArrayStream(ByteSegments.Latin1Bytes("abcd"))));
			Assert.Equal("WVdKalpBPT0=", ByteSegments.Latin1String(MimeEngine.ReadAll(twice)));
			// Reading all at once and reading byte by byte must give the same bytes.
			byte[] whole = MimeEngine.ReadAll(new SignedContentStream(new ByteArrayStream(data), ""));
			SignedContentStream bytes = new SignedContentStream(new ByteArrayStream(data), "");
			MemoryStream each = new MemoryStream();
			for (int b; (b = bytes.ReadByte()) != -1; ) each.WriteByte((byte)b);
			Assert.Equal(whole, each.ToArray());
		}

		[Fact]
		public void ByteEncoderFormats() {
			// The expected text is the MD5 digest of abc in lowercase hex.
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ByteSegments.EncodeText(8, ByteSegments.EncodeText(6, "abc")));
			// The bytes 0 'a' 0 'b' 0 begin as AGEAYgA= in the output.
			Assert.Equal("AGEAYgA=", ByteSegments.Latin1String(ByteSegments.EncodeBytes(1, ByteSegments.Latin1Bytes("\0a\0b\0"))).Substring(0, 8));
			Assert.Equal(new byte[] {0xfe, 0x01}, ByteSegments.DecodeBytes(8, ByteSegments.Latin1Bytes("fe01")));
			// + and %20 both give a space, and %C3%A9 gives the two UTF-8 bytes of é.
			Assert.Equal(System.Text.Encoding.UTF8.GetBytes("café au lait"), ByteSegments.DecodeBytes(3, ByteSegments.Latin1Bytes("caf%C3%A9+au%20lait")));
			// $ is outside the Base64 alphabet, so decoding throws.
			Assert.Throws<EngineException>(() => ByteSegments.DecodeBytes(1, ByteSegments.Latin1Bytes("ab$$")));
			ByteEncoder imap = new ByteEncoder(null, null);
			// Modified UTF-7 as used for IMAP mailbox names: & starts a shifted run and is itself
			// written &-. ü is U+00FC, and the Base64 of 00 FC is APw.
			imap.SetModifiedUtf7(true);
			Assert.Equal("Entw&APw-rfe &- Ordner", imap.EncodeUtf7("Entwürfe & Ordner"));
			Assert.Equal("Entwürfe & Ordner", imap.DecodeUtf7("Entw&APw-rfe &- Ordner"));
		}

		[Fact]
		public void CommandArgsParsesNamesIndexesAndValues() {
			// Names compare without case and the index comes from the brackets. GetValue trims the
			// value; GetRawValue keeps the spaces.
			CommandArgs set = new CommandArgs("AttachmentType[2]= text/plain ");
			Assert.True(set.NameIs("attachmenttype"));
			Assert.False(set.IsQuery());
			Assert.Equal(2, set.GetIndex());
			Assert.Equal("text/plain", set.GetValue());
			Assert.Equal(" text/plain ", set.GetRawValue());
			// Without = the argument is a query.
			Assert.True(new CommandArgs("MaxHeaders").IsQuery());
			Assert.True(new CommandArgs("X=True").GetBool());
			Assert.False(new CommandArgs("X=0").GetBool());
			Assert.Equal(42, new CommandArgs("X=42").GetInt());
			// A value that is not a boolean or a number throws instead of falling back to a
			// default.
			Assert.Throws<EngineException>(() => new CommandArgs("X=maybe").GetBool());
			Assert.Throws<EngineException>(() => new CommandArgs("X=ten").GetInt());
		}

		[Fact]
		public void TokenReaderReadsQuotedStringsGroupsAndBracketedAtoms() {
			// Quoted strings lose their quotes and backslash escapes. A parenthesised group stays
			// one token, parentheses included.
			TokenReader reader = new TokenReader("* LIST (\\HasNoChildren) \"/\" \"Sent \\\"Items\\\"\"");
			Assert.Equal("*", reader.Next());
			Assert.Equal("LIST", reader.Next());
			Assert.Equal("(\\HasNoChildren)", reader.Next());
			Assert.Equal("/", reader.Next());
			Assert.Equal("Sent \"Items\"", reader.Next());
			Assert.False(reader.HasMore());
			// Past the end, Next gives an empty string rather than null.
			Assert.Equal("", reader.Next());

			// With true, a bracket section with inner parentheses is a single token, and so is the
			// {12} count.
			TokenReader fetch = new TokenReader("(UID 7 BODY[HEADER.FIELDS (SUBJECT)] {12} (\"a\" \"b)\"))", true);
			Assert.Equal("UID", fetch.Next());
			Assert.Equal("7", fetch.Next());
			Assert.Equal("BODY[HEADER.FIELDS (SUBJECT)]", fetch.Next());
			Assert.Equal("{12}", fetch.Next());
			// A ) inside a quoted string does not close the group.
			Assert.Equal("(\"a\" \"b)\")", fetch.Next(false));
			// Next(true) returns a quoted string with its quotes.
			Assert.Equal("\"MIXED\"", new TokenReader("\"MIXED\" x").Next(true));
			// {13} announces a 13-byte literal after the CRLF. "Subject: )(\r\n" is 9 + 2 + 2 = 13
			// bytes, so its parentheses don't count toward the group.
			TokenReader literal = new TokenReader("* 1 FETCH (BODY[HEADER] {13}\r\nSubject: )(\r\n UID 4)");
			literal.Next();
			literal.Next();
			literal.Next();
			TokenReader items = new TokenReader(literal.Next(), true);
			Assert.Equal("BODY[HEADER]", items.Next());
			Assert.Equal("Subject: )(\r\n", items.Next());
			Assert.Equal("UID", items.Next());

			TextBuffer subtype = new TextBuffer();
			// ReadToken writes the token into the buffer without its quotes.
			TokenReader.ReadToken("\"MIXED\"", 0, subtype);
			Assert.Equal("MIXED", subtype.GetText());
			// LastToken gives the last item of the final group, unquoted.
			Assert.Equal("hello world", new TokenReader("* 1 FETCH (BODY[TEXT] \"hello world\")").LastToken());
			// An atom needs no quotes and embedded quotes are escaped. With false, even an atom is
			// quoted.
			Assert.Equal("INBOX", TokenReader.ToAString("INBOX", true));
			Assert.Equal("\"my \\\"box\\\"\"", TokenReader.ToAString("my \"box\"", true));
			Assert.Equal("\"secret\"", TokenReader.ToAString("secret", false));
		}

		[Fact]
		public void Rfc822DatesAreConvertedToLocalTime() {
			// At +0200, 12:30:05 is 10:30:05 UTC, which is then shifted to this machine's zone.
			// The (EET) comment is ignored.
			string local = MailboxNameEncoder.ToLocalDate("Tue, 10 Dec 2024 12:30:05 +0200 (EET)");
			DateTime expected = new DateTime(2024, 12, 10, 10, 30, 5, DateTimeKind.Utc).ToLocalTime();
			Assert.StartsWith(expected.ToString("ddd, dd MMM yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), local);
			// Text that doesn't parse as a date comes back unchanged.
			Assert.Equal("not a date", MailboxNameEncoder.ToLocalDate("not a date"));
			Assert.Matches(@"^[A-Z][a-z]{2}, \d{2} [A-Z][a-z]{2} \d{4} \d{2}:\d{2}:\d{2} [+-]\d{4}$", MailboxNameEncoder.Now());
		}

		[Fact]
		public void HeadersEncodeFoldAndDecode() {
			CharsetCodec codec = new CharsetCodec();
			// été in UTF-8 is the bytes C3 A9 74 C3 A9, which are w6l0w6k= in Base64.
			Assert.Equal("Subject: =?utf-8?B?w6l0w6k=?=", codec.EncodeHeader("Subject: ", "été", 76));
			// Whitespace between two encoded words is dropped. In Q encoding _ is a space, so "
			// et" keeps its leading space.
			Assert.Equal("été et hiver", codec.DecodeHeader("=?utf-8?B?w6l0w6k=?= =?iso-8859-1?Q?_et?= hiver"));
			// At width 20 the line folds after the comma, and the next line starts with a space.
			Assert.Equal("To: a@example.com,\r\n b@example.com", codec.FoldHeader("To: a@example.com, b@example.com", 20));
			ObjectList recipients = new ObjectList();
			// Setting list 0 again replaces its earlier recipients, while list 1 is kept
			// separately.
			HeaderAccessor.SetRecipients(recipients, "\"Doe, Jane\" <jane@example.com>, bob@example.com", 0);
			HeaderAccessor.SetRecipients(recipients, "cc@example.com", 1);
			HeaderAccessor.SetRecipients(recipients, "bob@example.com", 0);
			Assert.Equal("bob@example.com", HeaderAccessor.GetRecipients(recipients, 0));
			Assert.Equal("cc@example.com", HeaderAccessor.GetRecipients(recipients, 1));
			ObjectList grown = new ObjectList();
			grown.Append("a");
			// Resize pads the list with an empty entry, shown as the blank after the comma.
			grown.Resize(2);
			Assert.Equal("[a, ]", grown.ToString());
		}

		[Fact]
		public void MessageStreamAdapterConvertsToAndFromStreams() {
			MemoryStream user = new MemoryStream();
			// A Stream converts implicitly to the adapter, and writes reach the stream.
			MessageStreamAdapter adapter = user;
			adapter.Write(ByteSegments.Latin1Bytes("abc"));
			Assert.Equal("abc", ByteSegments.Latin1String(user.ToArray()));
			MemoryOutputStream memory = new MemoryOutputStream();
			Stream view = memory;
			view.Write(ByteSegments.Latin1Bytes("xyz"), 0, 3);
			view.Close();
			Assert.Equal("xyz", ByteSegments.Latin1String(memory.ToArray()));
			// Converting the Stream view back gives the same MemoryOutputStream, not a new
			// wrapper.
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
