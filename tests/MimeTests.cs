using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Exceptions;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	public class MimeTests {
		/// <summary>
		/// This message exercises an encoded-word Subject, a preamble and epilogue outside the
		/// boundaries, and a quoted-printable soft line break that joins "Caf=C3=A9 =" and "au
		/// lait". It also has base64 split over two lines that must decode to the four asserted
		/// bytes, and a nested multipart.
		/// </summary>
		const string Message = "From: ann@example.com\r\nSubject: =?iso-8859-1?Q?R=E9sum=E9?=\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\npreamble\r\n--b1\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nCaf=C3=A9 =\r\nau lait\r\n--b1\r\nContent-Type: application/octet-stream; name=\"data.bin\"\r\nContent-Disposition: attachment; filename=\"data.bin\"\r\nContent-Transfer-Encoding: base64\r\n\r\nAAEC\r\n/w==\r\n--b1\r\nContent-Type: multipart/alternative; boundary=\"b2\"\r\n\r\n--b2\r\nContent-Type: text/plain\r\n\r\ninner\r\n--b2--\r\n--b1--\r\nepilogue\r\n";

		static void AssertDecoded(Mime mime) {
			Assert.Equal("multipart/mixed", mime.ContentType);
			Assert.Equal("b1", mime.Boundary);
			Assert.Equal(3, mime.Parts.Count);
			Assert.Equal("text/plain", mime.Parts[0].ContentType);
			Assert.Equal("Café au lait", mime.Parts[0].DecodedString);
			Assert.Equal("data.bin", mime.Parts[1].Filename);
			Assert.Equal(new byte[] {0, 1, 2, 255}, mime.Parts[1].DecodedStringB);
			Assert.Equal("multipart/alternative", mime.Parts[2].ContentType);
			// The nested multipart is not flattened. It stays one part whose raw bytes still hold
			// the inner boundary lines.
			Assert.Contains("--b2\r\nContent-Type: text/plain\r\n\r\ninner\r\n--b2--", Encoding.ASCII.GetString(mime.Parts[2].DecodedStringB));
			Assert.Contains(mime.MessageHeaders, h => h.Field == "Subject");
		}

		[Fact]
		public void DecodesFromStringFileAndStream() {
			Mime mime = new Mime();
			MimeEngine engine = Engines.Of<MimeEngine>(mime);
			mime.Message = Message;
			engine.DecodeFromString();
			AssertDecoded(mime);

			string path = Path.GetTempFileName();
			// The file copy uses bare LF line ends, so decoding from a file must accept LF as well
			// as CRLF.
			File.WriteAllText(path, Message.Replace("\r\n", "\n"));
			mime = new Mime();
			mime.Message = path;
			Engines.Of<MimeEngine>(mime).DecodeFromFile();
			AssertDecoded(mime);

			mime = new Mime();
			Engines.Of<MimeEngine>(mime).DecodeFromStream((MessageStreamAdapter)new MemoryStream(Encoding.ASCII.GetBytes(Message)));
			AssertDecoded(mime);
		}

		[Fact]
		public void EncodesPartsToStringAndFileAndDecodesThemBack() {
			string file = Path.GetTempFileName();
			byte[] binary = new byte[1000];
			new Random(7).NextBytes(binary);
			File.WriteAllBytes(file, binary);

			Mime mime = new Mime();
			MimeEngine engine = Engines.Of<MimeEngine>(mime);
			MIMEPart text = new MIMEPart();
			// Part 0 has both a file and a string and decodes back as the string. Part 1 has only
			// the file, whose bytes and file name must survive the round trip.
			text.DecodedFile = file;
			text.DecodedString = "Hello, world.";
			mime.Parts.Add(text);
			MIMEPart attachment = new MIMEPart();
			attachment.DecodedFile = file;
			mime.Parts.Add(attachment);
			engine.EncodeToString();
			// Encoding puts the headers apart from the body. The decoder needs both, since the
			// boundary is only in the headers.
			string headers = mime.MessageHeadersString;
			Assert.Contains("MIME-Version: 1.0\r\n", headers);
			Assert.Contains("Content-Type: multipart/mixed; boundary=\"" + mime.Boundary + "\"", headers);

			Mime back = new Mime();
			back.MessageHeadersString = headers;
			back.MessageB = mime.MessageB;
			Engines.Of<MimeEngine>(back).DecodeFromString();
			Assert.Equal(2, back.Parts.Count);
			Assert.Equal("Hello, world.", back.Parts[0].DecodedString);
			Assert.Equal(binary, back.Parts[1].DecodedStringB);
			Assert.Equal(Path.GetFileName(file), back.Parts[1].Filename);

			string output = Path.GetTempFileName();
			// For EncodeToFile, Message is read as the output path, as it is read as the input
			// path for DecodeFromFile.
			mime.Message = output;
			engine.EncodeToFile();
			back = new Mime();
			back.MessageHeadersString = headers;
			back.Message = output;
			Engines.Of<MimeEngine>(back).DecodeFromFile();
			Assert.Equal(binary, back.Parts[1].DecodedStringB);
		}

		[Fact]
		public void RaisesHeaderAndProgressEventsAndRejectsMalformedMessages() {
			Mime mime = new Mime();
			List<string> headers = new List<string>();
			List<int> progress = new List<int>();
			mime.OnHeader += (s, e) => headers.Add(e.PartIndex + " " + e.Field + ": " + e.Value);
			mime.OnProgress += (s, e) => progress.Add(e.PercentDone);
			mime.Message = Message;
			Engines.Of<MimeEngine>(mime).DecodeFromString();
			// Header values arrive undecoded. The part index is -1 for the message's own headers
			// and the part number for a part's headers.
			Assert.Contains("-1 Subject: =?iso-8859-1?Q?R=E9sum=E9?=", headers);
			Assert.Contains("1 Content-Disposition: attachment; filename=\"data.bin\"", headers);
			// The asserted progress count is three for this message.
			Assert.Equal(3, progress.Count);

			mime = new Mime();
			// The declared boundary never appears in the body, so decoding must fail with the
			// asserted code.
			mime.Message = "Subject: x\r\nContent-Type: multipart/mixed; boundary=\"none\"\r\n\r\nno parts here\r\n";
			EngineException e1 = Assert.Throws<EngineException>(() => Engines.Of<MimeEngine>(mime).DecodeFromString());
			Assert.Equal(204, e1.GetCode());
			mime = new Mime();
			// Encoding with no parts must throw.
			Assert.Throws<EngineException>(() => Engines.Of<MimeEngine>(mime).EncodeToString());
			MIMEPart part = new MIMEPart();
			// A header line with an empty field name must not stop the Content-Type after it from
			// being read.
			part.Headers = ": note\r\nContent-Type: text/html";
			Assert.Equal("text/html", part.ContentType);
		}
	}
}
