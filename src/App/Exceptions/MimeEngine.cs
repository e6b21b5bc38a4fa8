using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   Decodes a MIME message into headers and parts, and encodes parts into a MIME message.
	/// </summary>
	internal class MimeEngine : ClientContext {
		private IMimeComponent owner;
		private string boundary = "";
		private string contentType = "";
		private string contentTypeAttr = "";
		private ObjectList headers = new ObjectList();
		private ObjectList parts = new ObjectList();
		private byte[] message = ClientContext.EmptyBytes;
		private byte[] source = ClientContext.EmptyBytes;
		private int maxParts = 100;
		private bool includeHeaders = false;
		private bool sanitizeFilename = false;

		public MimeEngine(object owner, object syncRoot) : base(syncRoot) {
			this.owner = owner as IMimeComponent;
		}

		/// <summary>
		/// A query returns the current value as text and a set returns "". Names not handled here
		/// go to the base class.
		/// </summary>
		protected internal override string ReadSetting(CommandArgs args) {
			if (args.NameIs("MaxParts")) {
				if (args.IsQuery()) return "" + maxParts;
				SetMaxParts(args.GetInt());
			} else if (args.NameIs("IncludeHeaders")) {
				if (args.IsQuery()) return "" + includeHeaders;
				includeHeaders = args.GetBool();
			} else if (args.NameIs("SanitizeFilename")) {
				if (args.IsQuery()) return "" + sanitizeFilename;
				sanitizeFilename = args.GetBool();
			} else {
				return base.ReadSetting(args);
			}
			return "";
		}

		public void SetBoundary(string value) {
			boundary = (value == null) ? "" : value;
		}

		public string GetBoundary() {
			return boundary;
		}

		public void SetContentType(string value) {
			contentType = (value == null) ? "" : value;
		}

		public string GetContentType() {
			return contentType;
		}

		public void SetContentTypeAttr(string value) {
			contentTypeAttr = (value == null) ? "" : value;
		}

		public string GetContentTypeAttr() {
			return contentTypeAttr;
		}

		/// <summary>
		///   Sets the message headers from text; its Content-Type gives the content type, attributes and boundary.
		/// </summary>
		public void SetHeaders(string text) {
			HeaderBlock.ParseHeaders(headers, text);
			ApplyContentType();
		}

		public string GetHeaderText() {
			return HeaderBlock.Serialize(headers);
		}

		public ObjectList GetHeaders() {
			return headers;
		}

		public ObjectList GetParts() {
			return parts;
		}

		public byte[] GetMessage() {
			return message;
		}

		public void SetMessage(byte[] value) {
			message = (value == null) ? ClientContext.EmptyBytes : value;
		}

		public bool DetectsCharsets() {
			return false;
		}

		public bool SanitizesFilenames() {
			return sanitizeFilename;
		}

		public bool UnquotedBoundary() {
			return false;
		}

		public void SetMaxParts(int value) {
			maxParts = value;
		}

		/// <summary>
		///   Runs an action: 1 decode from file, 2 decode from string, 3 encode to file, 4 encode to string, 5 reset.
		/// </summary>
		public void DoAction(int action) {
			switch (action) {
				case 1: DecodeFromFile(); break;
				case 2: DecodeFromString(); break;
				case 3: EncodeToFile(); break;
				case 4: EncodeToString(); break;
				case 5: Reset(); break;
				default: throw new EngineException(202, "Unknown action: " + action + ".");
			}
		}

		public MimePart GetPart(int index) {
			return (MimePart)parts.ItemAt(index);
		}

		/// <summary>
		/// Shrinking drops parts from the end and growing appends empty parts. Parts below count
		/// are kept as they are.
		/// </summary>
		public void SetPartCount(int count) {
			if (count < parts.Size()) parts.Resize(count);
			while (parts.Size() < count) parts.Append(new MimePart());
		}

		public byte[] GetPartContent(int index) {
			return GetPart(index).GetContentBytes();
		}

		public void SetPartEncoding(int index, int encoding) {
			Changed(index).SetEncodingIndex(encoding);
		}

		public void SetPartParameters(int index, string attributes) {
			Changed(index).ParseContentType(attributes);
		}

		public void SetPartContentType(int index, string type) {
			Changed(index).SetContentType(type);
		}

		public void SetPartData(int index, object data) {
			// Text is encoded with the component's codec. Any other value must be a byte array, or
			// the cast throws.
			Changed(index).SetContentBytes((data is string) ? codec.Encode((string)data) : (byte[])data);
		}

		public void SetPartHeaders(int index, string text) {
			GetPart(index).ParseHeaderText(text);
		}

		public void SetPartFile(int index, string path) {
			Changed(index).SetText(path);
		}

		public void SetPartContentId(int index, string id) {
			Changed(index).SetContentId(id);
		}

		public void SetPartDisposition(int index, string disposition) {
			Changed(index).SetDisposition(disposition);
		}

		/// <summary>
		/// Clears the part's stored headers so they are rebuilt from its fields. Setting a field
		/// after SetPartHeaders discards those headers.
		/// </summary>
		private MimePart Changed(int index) {
			MimePart part = GetPart(index);
			part.Headers.Clear();
			return part;
		}

		/// <summary>
		///   Decodes the message in the file that Message names.
		/// </summary>
		public void DecodeFromFile() {
			string path = CertificateTextDecoder.ToText(message, GetCharset());
			try {
				Decode(File.ReadAllBytes(path));
			} catch (IOException e) {
				throw new EngineException(e, 305, "Cannot read file " + path + ": " + e.Message);
			}
		}

		public void DecodeFromStream(MessageStreamAdapter input) {
			byte[] data;
			try {
				data = ReadAll(input);
			} catch (IOException e) {
				throw new EngineException(e, 305, "Cannot read the stream: " + e.Message);
			}
			Decode(data);
		}

		public void DecodeFromString() {
			Decode(message);
		}

		/// <summary>
		///   Encodes the message into the file that Message names.
		/// </summary>
		public void EncodeToFile() {
			string path = CertificateTextDecoder.ToText(message, GetCharset());
			MessageStreamAdapter output;
			try {
				output = new FileOpener(path);
			} catch (Exception e) {
				throw new EngineException(e, 304, "Cannot write file " + path + ": " + e.Message);
			}
			try {
				EncodeTo(output);
			} finally {
				// Closed even when Encode or the write throws.
				output.Close();
			}
		}

		public void EncodeTo(MessageStreamAdapter output) {
			byte[] body = Encode();
			try {
				output.Write(body);
				output.Flush();
			} catch (IOException e) {
				throw new EngineException(e, 304, "Cannot write the output: " + e.Message);
			}
		}

		public void EncodeToString() {
			message = Encode();
		}

		public void Reset() {
			parts.Clear();
			headers.Clear();
			message = source = ClientContext.EmptyBytes;
			contentType = contentTypeAttr = boundary = "";
		}

		/// <summary>
		///   Sets the Content-Type and MIME-Version headers and returns the body (with the headers when IncludeHeaders).
		/// </summary>
		private byte[] Encode() {
			if (parts.Size() == 0) throw new EngineException(203, "No parts to encode.");
			// A generated boundary is stored, so later encodes reuse it.
			if (boundary.Length == 0) boundary = "boundary" + Guid.NewGuid().ToString("N");
			if (contentType.Length == 0) contentType = "multipart/mixed";
			string type = contentType + "; boundary=\"" + boundary + "\"" + ((contentTypeAttr.Length > 0) ? "; " + contentTypeAttr : "");
			// Walks backwards so a removal leaves the indexes still to visit valid. Every copy of
			// the two headers is removed.
			for (int i = headers.Size() - 1; i >= 0; i--) {
				HeaderValue header = (HeaderValue)headers.ItemAt(i);
				if (header.HasName("Content-Type") || header.HasName("MIME-Version")) headers.RemoveItemAt(i);
			}
			headers.InsertAt(new HeaderValue("MIME-Version", "1.0"), 0);
			headers.InsertAt(new HeaderValue("Content-Type", type), 1);

			MemoryStream body = new MemoryStream();
			// Without IncludeHeaders the body starts at the first delimiter, and the headers are
			// only in GetHeaderText.
			if (includeHeaders) Write(body, GetHeaderText() + "\r\n");
			for (int i = 0; i < parts.Size(); i++) {
				MimePart part = (MimePart)parts.ItemAt(i);
				Write(body, "--" + boundary + "\r\n" + part.GetHeaderText() + "\r\n");
				byte[] content = EncodeContent(part);
				body.Write(content, 0, content.Length);
				Write(body, "\r\n");
				// Progress per part: with 3 parts it reports 33, 66, then 100.
				if (owner != null) owner.FireProgress((i + 1) * 100 / parts.Size());
			}
			Write(body, "--" + boundary + "--\r\n");
			return body.ToArray();
		}

		private static void Write(MemoryStream output, string text) {
			byte[] data = ByteSegments.Latin1Bytes(text);
			output.Write(data, 0, data.Length);
		}

		private static byte[] EncodeContent(MimePart part) {
			byte[] content;
			try {
				// A Source stream wins over FilePath, which wins over the stored content.
				if (part.Source != null) content = ReadAll(part.Source);
				else if (part.FilePath.Length > 0) content = File.ReadAllBytes(part.FilePath);
				else content = part.GetContentBytes();
			} catch (IOException e) {
				throw new EngineException(e, 305, "Cannot read the part data: " + e.Message);
			}
			switch (part.GetEncodingCode()) {
				case 2: return ByteSegments.ToBase64(content, 0, content.Length, true);
				case 1: return QuotedPrintable(content);
				default: return content;
			}
		}

		internal static byte[] ReadAll(MessageStreamAdapter input) {
			MemoryStream data = new MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = input.ReadBlock(buffer, 0, buffer.Length)) > 0) data.Write(buffer, 0, count);
			return data.ToArray();
		}

		/// <summary>
		///   Quoted-printable (RFC 2045): lines of at most 76 characters, CRLF kept as line breaks.
		/// </summary>
		private static byte[] QuotedPrintable(byte[] data) {
			ByteBuffer output = new ByteBuffer();
			int column = 0;
			for (int i = 0; i < data.Length; i++) {
				byte value = data[i];
				// Only a CRLF pair is a hard line break. A lone CR or LF is encoded as =0D or =0A.
				if (value == 13 && i + 1 < data.Length && data[i + 1] == 10) {
					output.Append(ClientContext.CrLf);
					column = 0;
					i++;
					continue;
				}
				// A space or tab right before a line end or the end of data is encoded, so "a
				// \r\n" becomes "a=20\r\n". Trailing whitespace may be stripped in transport.
				bool lineEnds = (i + 1 == data.Length) || (data[i + 1] == 13);
				string text = ((value >= 33 && value <= 126 && value != '=') || ((value == 32 || value == 9) && !lineEnds)) ? ((char)value).ToString() : "=" + value.ToString("X2");
				// Breaks at 75 so the soft-break "=" still fits in a 76-character line.
				if (column + text.Length > 75) {
					output.AppendText("=\r\n");
					column = 0;
				}
				output.AppendText(text);
				column += text.Length;
			}
			return output.ToArray();
		}

		/// <summary>
		///   Parses the headers (unless already set) and the parts; part contents are decoded when first read.
		/// </summary>
		private void Decode(byte[] data) {
			// Normalized first: every offset below, and those kept in parts, refers to this CRLF
			// buffer stored in source.
			data = ToCrLf(data);
			int bodyStart = 0;
			// Headers already set, for example by SetHeaders, are kept, and then all of data is
			// the body.
			if (headers.Size() == 0) {
				int end = IndexOf(data, ByteSegments.Latin1Bytes("\r\n\r\n"), 0);
				// The slice keeps the CRLF of the last header line. With no blank line the whole
				// data is headers and the body is empty.
				string headerText = (end < 0) ? ByteSegments.Latin1String(data) : ByteSegments.Latin1String(ByteSegments.SubArray(data, 0, end + 2));
				// A blank line with no colon before it means there are no headers.
				if (end >= 0 && headerText.IndexOf(':') < 0) throw new EngineException(204, "Invalid MIME message: no headers.");
				HeaderBlock.ParseHeaders(headers, headerText);
				bodyStart = (end < 0) ? data.Length : end + 4;
			}
			for (int i = 0; i < headers.Size(); i++) {
				HeaderValue header = (HeaderValue)headers.ItemAt(i);
				if (owner != null) owner.FireHeader(-1, header.GetName(), CertificateTextDecoder.ToBytes(header.GetValue(), GetCharset()));
			}
			ApplyContentType();
			// Set before AddPart, whose progress divides by this length.
			source = data;
			parts.Clear();
			// A single-part message becomes one part carrying the Content-* headers and the whole
			// body.
			if (!contentType.ToLower().StartsWith("multipart/")) {
				ObjectList partHeaders = new ObjectList();
				for (int i = 0; i < headers.Size(); i++) {
					if (((HeaderValue)headers.ItemAt(i)).GetName().ToLower().StartsWith("content-")) partHeaders.Append(headers.ItemAt(i));
				}
				AddPart(partHeaders, bodyStart, data.Length - bodyStart);
			} else {
				if (boundary.Length == 0) throw new EngineException(204, "Invalid MIME message: no boundary.");
				byte[] delimiter = ByteSegments.Latin1Bytes("--" + boundary);
				int position = IndexOf(data, delimiter, bodyStart);
				if (position < 0) throw new EngineException(204, "Invalid MIME message: boundary not found.");
				// Parts past maxParts are not read.
				while (position >= 0 && parts.Size() < maxParts) {
					int start = position + delimiter.Length;
					if (start + 1 < data.Length && data[start] == '-' && data[start + 1] == '-') break;
					start = IndexOf(data, ClientContext.CrLf, start);
					if (start < 0) break;
					start += 2;
					// Searching from the delimiter's own CRLF lets that CRLF also begin the next
					// delimiter, so an empty part "--b\r\n--b" is found.
					int next = IndexOf(data, ByteSegments.Latin1Bytes("\r\n--" + boundary), start - 2);
					int end = (next < 0) ? data.Length : next;
					// Same start: a part with no headers begins with CRLF, which makes split equal
					// start - 2.
					int split = IndexOf(data, ByteSegments.Latin1Bytes("\r\n\r\n"), start - 2);
					ObjectList partHeaders = new ObjectList();
					int contentStart = start;
					// A blank line beyond the next delimiter belongs to a later part, so this part
					// has no headers and its content starts at start.
					if (split >= 0 && split < end) {
						if (split >= start) HeaderBlock.ParseHeaders(partHeaders, ByteSegments.Latin1String(ByteSegments.SubArray(data, start, split - start + 2)));
						contentStart = split + 4;
					}
					// "\r\n\r\n--b" gives end = split + 2 and contentStart = split + 4, so the
					// length is clamped to 0.
					AddPart(partHeaders, contentStart, Math.Max(0, end - contentStart));
					// next + 2 skips the CRLF, so position points at "--" just as on the first
					// pass.
					position = (next < 0) ? -1 : next + 2;
				}
			}
		}

		private void AddPart(ObjectList partHeaders, int offset, int length) {
			// Only the offset and length into source are kept; DecodePart cuts out and decodes the
			// content.
			MimePart part = new MimePart(false, this);
			part.LoadHeaders(partHeaders);
			part.StreamOffset = offset;
			part.KnownLength = length;
			parts.Append(part);
			for (int i = 0; i < partHeaders.Size(); i++) {
				HeaderValue header = (HeaderValue)partHeaders.ItemAt(i);
				if (owner != null) owner.FireHeader(parts.Size() - 1, header.GetName(), CertificateTextDecoder.ToBytes(header.GetValue(), GetCharset()));
			}
			// Progress is by bytes reached, capped at 100. Max(1, ...) avoids dividing by zero on
			// empty data.
			if (owner != null) owner.FireProgress(Math.Min(100, (int)((offset + length) * 100L / Math.Max(1, source.Length))));
		}

		/// <summary>
		///   Decodes a part's content from the decoded message, and writes it to a file when asked for a path.
		/// </summary>
		public void DecodePart(MimePart part, bool pathOnly) {
			// Offsets are into source, so they hold only until the next Decode or Reset.
			byte[] raw = ByteSegments.SubArray(source, (int)part.StreamOffset, (int)part.KnownLength);
			string encoding = part.GetTransferEncoding().ToLower();
			if (encoding == "base64") {
				part.Content = new Base64Encoder().Decode(raw, 0, raw.Length);
			} else if (encoding == "quoted-printable") {
				try {
					part.Content = new QuotedPrintableDecoder().DecodeBlock(raw, 0, raw.Length);
				} catch (EngineException e) {
					// Bad quoted-printable is reported as an error event, and the raw bytes are
					// kept instead of failing the decode.
					if (owner != null) owner.FireError(e.GetCode(), "Invalid quoted-printable data: " + e.GetDescription());
					part.Content = raw;
				}
			} else {
				part.Content = raw;
			}
			if (pathOnly && part.FilePath.Length == 0) {
				// GetFileName drops any directory in the part's name so the file lands in the temp
				// folder. An existing file of that name is overwritten.
				string path = Path.Combine(Path.GetTempPath(), (part.ReadFileName().Length > 0) ? Path.GetFileName(part.ReadFileName()) : MailboxNameEncoder.UniqueName("part"));
				try {
					File.WriteAllBytes(path, part.Content);
				} catch (IOException e) {
					throw new EngineException(e, 304, "Cannot write file " + path + ": " + e.Message);
				}
				part.FilePath = path;
			}
		}

		private void ApplyContentType() {
			HeaderValue header = HeaderBlock.Find(headers, "Content-Type");
			// Without a Content-Type header, the content type, attributes and boundary keep their
			// previous values.
			if (header == null) return;
			MimePart type = new MimePart(true, null);
			type.SetContentType(HeaderBlock.Unfold(header.GetValue()));
			contentType = type.GetContentType();
			boundary = type.GetBoundary();
			contentTypeAttr = type.ContentTypeParams;
		}

		internal static byte[] ToCrLf(byte[] data) {
			for (int i = 0; i < data.Length; i++) {
				// Copies only when a bare LF exists; otherwise the same array is returned.
				if (data[i] == 10 && (i == 0 || data[i - 1] != 13)) return BufferHelper.NormalizeLineBreaks(new ByteBuffer().SetBytes(data)).ToArray();
			}
			return data;
		}

		internal static int IndexOf(byte[] data, byte[] pattern, int start) {
			// A negative start counts as 0, and an empty pattern matches at start.
			for (int i = Math.Max(0, start); i + pattern.Length <= data.Length; i++) {
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}
	}
}
