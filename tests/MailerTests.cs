using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Exceptions;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	public class MailerTests {
		/// <summary>
		///   The message the SMTP server saved, decoded by the MIME engine.
		/// </summary>
		static MimeEngine Decode(string marker) {
			string message = SmtpTests.ReceivedWith(marker);
			MimeEngine mime = new MimeEngine(null, null);
			mime.SetMessage(Encoding.UTF8.GetBytes(message));
			mime.DecodeFromString();
			return mime;
		}

		[Fact]
		public void SfilemailerSendsFileAttachments() {
			// The fixed file names matter, because the received parts must report them back as
			// attachment names.
			string text = Path.Combine(Path.GetTempPath(), "notes.txt"), binary = Path.Combine(Path.GetTempPath(), "data.bin");
			File.WriteAllText(text, "Some notes.\r\n");
			byte[] data = new byte[3000];
			// The seeded generator gives the same 3000 bytes of binary content on every run.
			new Random(3).NextBytes(data);
			File.WriteAllBytes(binary, data);
			string subject = Guid.NewGuid().ToString("N");
			Sfilemailer mailer = new Sfilemailer();
			mailer.MailServer = "127.0.0.1";
			mailer.From = "ann@example.com";
			mailer.SendTo = "bob@example.com";
			mailer.Subject = subject;
			mailer.MessageText = "See the files.";
			List<string> trail = new List<string>();
			mailer.OnPITrail += (s, e) => trail.Add(e.Message);
			int transfers = 0;
			mailer.OnTransfer += (s, e) => transfers++;
			FileMailerEngine engine = Engines.Of<FileMailerEngine>(mailer);
			engine.AddAttachment(text);
			engine.AddAttachment(binary);
			engine.Send();
			// A "DATA" line in the trail shows the message reached the SMTP data phase.
			Assert.Contains("DATA", trail);
			Assert.True(transfers > 0);

			MimeEngine received = Decode(subject);
			// Part 0 is the message text and the attachments follow in the order they were added.
			Assert.Equal(3, received.GetParts().Size());
			Assert.Equal("See the files.", Encoding.UTF8.GetString(received.GetPart(0).GetContentBytes()).Trim());
			Assert.Equal("notes.txt", received.GetPart(1).ReadFileName());
			Assert.Equal("Some notes.\r\n", Encoding.UTF8.GetString(received.GetPart(1).GetContentBytes()));
			Assert.Equal("data.bin", received.GetPart(2).ReadFileName());
			Assert.Equal(data, received.GetPart(2).GetContentBytes());

			// The engine still holds the two earlier attachments. Adding a path that does not
			// exist must make the next Send throw.
			engine.AddAttachment(Path.Combine(Path.GetTempPath(), "missing.file"));
			Assert.Throws<EngineException>(() => engine.Send());
		}

		[Fact]
		public void ShtmlmailerEmbedsImagesWithAPlainTextAlternative() {
			string image = Path.Combine(Path.GetTempPath(), "logo.gif");
			// These bytes are only checked to come back unchanged in the image part.
			byte[] gif = {0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0, 0, 0, 0x3b};
			File.WriteAllBytes(image, gif);
			string subject = Guid.NewGuid().ToString("N");
			Shtmlmailer mailer = new Shtmlmailer();
			mailer.MailServer = "127.0.0.1";
			mailer.From = "ann@example.com";
			mailer.SendTo = "bob@example.com";
			mailer.Subject = subject;
			// The HTML mixes a style block, named entities, a bare ampersand and a numeric
			// reference. The plain-text alternative must turn &nbsp; into a space, decode &amp;,
			// leave &#xD800; as written and drop the style text. The HTML part keeps all of it
			// verbatim.
			mailer.MessageHTML = "<html><head><style>p { color: red }</style></head><body><p>Hello&nbsp;&amp; welcome</p><p>Fish & chips &amp; peas &#xD800;</p><img src=\"" + image + "\"></body></html>";
			HtmlMailerEngine engine = Engines.Of<HtmlMailerEngine>(mailer);
			engine.Send();

			MimeEngine received = Decode(subject);
			// The top level is multipart/related, with the alternative first and the image second.
			Assert.Equal("multipart/related", received.GetContentType());
			MimePart alternative = received.GetPart(0), picture = received.GetPart(1);
			Assert.Equal(gif, picture.GetContentBytes());
			string contentId = picture.GetContentId().Trim('<', '>');
			Assert.NotEqual("", contentId);
			// The alternative part is itself multipart, so it is decoded again with its own
			// headers, which carry its boundary.
			MimeEngine inner = new MimeEngine(null, null);
			inner.SetHeaders(alternative.GetHeaderText());
			inner.SetMessage(alternative.GetContentBytes());
			inner.DecodeFromString();
			Assert.Equal("multipart/alternative", inner.GetContentType());
			Assert.Contains("Hello & welcome", Encoding.UTF8.GetString(inner.GetPart(0).GetContentBytes()));
			Assert.Contains("Fish & chips & peas &#xD800;", Encoding.UTF8.GetString(inner.GetPart(0).GetContentBytes()));
			Assert.DoesNotContain("color", Encoding.UTF8.GetString(inner.GetPart(0).GetContentBytes()));
			string html = Encoding.UTF8.GetString(inner.GetPart(1).GetContentBytes());
			// The img src must be rewritten from the file path to a cid: reference equal to the
			// image part's Content-ID.
			Assert.Contains("<img src=\"cid:" + contentId + "\"", html);
			Assert.Contains("<style>p { color: red }</style>", html);
			Assert.Contains("Hello&nbsp;&amp; welcome", html);
		}
	}
}
