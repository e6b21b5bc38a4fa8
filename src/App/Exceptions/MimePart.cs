using System;
using System.Collections;
using System.IO;

namespace App.Exceptions
{
	/// <summary>
	/// MIME body part that keeps its header fields both as parsed properties and as a header list.
	/// Its content can come from a byte array, a file path or a stream adapter. When created
	/// unloaded with an owning MimeEngine, the content is decoded on first access through
	/// EnsureLoaded.
	/// </summary>
	internal class MimePart : SettingsBase {
		/// <summary>
		/// Filled directly by ApplyHeaders, or rebuilt from the properties by BuildHeaders when
		/// GetHeaders finds it empty.
		/// </summary>
		protected internal ObjectList Headers = new ObjectList();

		/// <summary>
		/// BuildHeaders appends these after the standard Content-* fields.
		/// </summary>
		protected internal ObjectList ExtraHeaders = new ObjectList();

		protected internal string MimeType = "";
		/// <summary>
		/// Content-Type parameters other than name and boundary, joined with "; ". A charset
		/// parameter stays in here and is also copied to Charset.
		/// </summary>
		protected internal string ContentTypeParams = "";
		protected internal string ContentIdentifier = "";

		protected internal string DispositionType = "";
		/// <summary>
		/// Content-Disposition parameters other than filename and name, joined with "; ".
		/// </summary>
		protected internal string DispositionParams = "";

		/// <summary>
		/// Kept in step with EncodingIndex by SetEncodingIndex and SetEncodingName.
		/// </summary>
		protected internal string TransferEncoding = "";

		protected internal string FileName = "";
		protected internal string Name = "";
		protected internal string FilePath = "";
		protected internal string Boundary = "";
		protected internal string Charset = "";

		protected internal MessageStreamAdapter Source = null;

		protected internal MessageStreamAdapter Destination = null;

		public byte[] Content = ClientContext.EmptyBytes;
		/// <summary>
		/// Position in encodingNames, or -1 when the transfer encoding is empty or not in that
		/// table.
		/// </summary>
		public int EncodingIndex = -1;

		/// <summary>
		/// When false and an engine is attached, EnsureLoaded asks the engine to decode this part
		/// before content or path is returned.
		/// </summary>
		protected internal bool IsLoaded = true;
		private bool detectCharset = false;
		private MimeEngine engine = null;

		public long StreamOffset = -1L;

		/// <summary>
		/// -1 means unknown. GetContentLength reports this value while the part is unloaded, and
		/// EnsureLoaded sets it to the decoded content length.
		/// </summary>
		public long KnownLength = -1L;

		/// <summary>
		/// Order matters: callers pass indexes, so 1 selects quoted-printable and 2 selects base64.
		/// </summary>
		private static string[] encodingNames = new string[] {
			"7bit",
			"quoted-printable",
			"base64",
			"8bit",
			"binary"
		};

		/// <summary>
		/// Field initializers for encodingNames and extensionTypes run before this body, so the
		/// table exists here even though it is declared at the end of the class. Each entry uses
		/// index 1 (quoted-printable) or index 2 (base64).
		/// </summary>
		static MimePart() {
			AddExtension("avi", "video/avi", 2);
			AddExtension("bmp", "image/bmp", 1);
			AddExtension("com", "application/octet-stream", 2);
			AddExtension("css", "text/css", 1);
			AddExtension("doc", "application/msword", 2);
			AddExtension("exe", "application/octet-stream", 2);
			AddExtension("gif", "image/gif", 1);
			AddExtension("htm", "text/html", 1);
			AddExtension("html", "text/html", 1);
			AddExtension("jpg", "image/jpeg", 2);
			AddExtension("jpeg", "image/jpeg", 2);
			AddExtension("mid", "audio/midi", 2);
			AddExtension("midi", "audio/midi", 2);
			AddExtension("mjpg", "video/x-motion-jpeg", 2);
			AddExtension("mov", "video/quicktime", 2);
			AddExtension("mp2", "audio/mpeg", 2);
			AddExtension("mp3", "audio/mpeg", 2);
			AddExtension("mpeg", "video/mpeg", 2);
			AddExtension("mpg", "video/mpeg", 2);
			AddExtension("pdf", "application/pdf", 2);
			AddExtension("png", "image/png", 2);
			AddExtension("ppt", "application/mspowerpoint", 2);
			AddExtension("sgm", "text/sgml", 1);
			AddExtension("sgml", "text/sgml", 1);
			AddExtension("swf", "application/x-shockwave-flash", 2);
			AddExtension("tar", "application/x-tar", 2);
			AddExtension("tif", "image/tiff", 2);
			AddExtension("tiff", "image/tiff", 2);
			AddExtension("txt", "text/plain", 1);
			AddExtension("wav", "audio/wav", 2);
			AddExtension("wma", "audio/x-ms-wma", 2);
			AddExtension("wmv", "video/x-ms-wmv", 2);
			AddExtension("xml", "text/xml", 1);
			AddExtension("zip", "application/x-compressed", 2);
		}

		/// <summary>
		/// Stores a two-element array {mime type, encoding name}, which ApplyFileName reads back as
		/// entry[0] and entry[1].
		/// </summary>
		private static void AddExtension(string extension, string mimeType, int encodingIndex) {
			ThreadWaiter.Put(extensionTypes, extension, new string[] { mimeType, encodingNames[encodingIndex] });
		}

		public MimePart(string path) {
			SetText(path);
		}

		public MimePart(MessageStreamAdapter source) {
			AssignSource(source);
		}

		/// <summary>
		/// The encoding is set first so that AssignSource sees a non-empty TransferEncoding and
		/// does not replace it with base64.
		/// </summary>
		public MimePart(MessageStreamAdapter source, string encoding) {
			if (encoding.Length > 0) {
				SetEncodingName(encoding);
			}
			AssignSource(source);
		}

		public MimePart(byte[] content) : this("", -1, content) {
		}

		/// <summary>
		/// The order is deliberate: text/plain is a default that parsed headers may override. For
		/// example, with "" headers and index -1, TransferEncoding becomes "" but MimeType stays
		/// text/plain, so SetContentBytes skips its byte scan.
		/// </summary>
		public MimePart(string headerText, int encodingIndex, byte[] content) {
			SetContentType("text/plain");
			ParseHeaderText(headerText);
			SetEncodingIndex(encodingIndex);
			SetContentBytes(content);
		}

		public MimePart() : this(true, null) {
		}

		/// <summary>
		/// With an owner, the part copies the owner's charset-detection flag and charset. Passing
		/// loaded=false defers content to engine.DecodePart.
		/// </summary>
		public MimePart(bool loaded, MimeEngine owner) {
			IsLoaded = loaded;
			engine = owner;
			if (owner != null) {
				SetDetectCharset(owner.DetectsCharsets());
				Charset = owner.GetCharset();
			}
		}

		public bool DetectsCharset() {
			return detectCharset;
		}

		public void SetDetectCharset(bool value) {
			detectCharset = value;
		}

		public string GetBoundary() {
			return Boundary;
		}

		public void SetBoundary(string value) {
			Boundary = (value != null ? value : "");
		}

		/// <summary>
		/// Splits at the first ';', but only when it is past position 0. For example, "attachment;
		/// filename=a.txt" gives type "attachment" and passes " filename=a.txt" to
		/// ParseDisposition.
		/// </summary>
		public void SetDisposition(string value) {
			int separator = value.IndexOf(";");
			if (separator > 0) {
				DispositionType = ByteSegments.Slice(value, 0, separator);
				ParseDisposition(ByteSegments.Slice(value, separator + 1));
			}
			else {
				DispositionType = value;
			}
		}

		public string GetDisposition() {
			return DispositionType;
		}

		/// <summary>
		/// DispositionParams is reset on each call so parameters do not pile up. FileName and Name
		/// are not reset, so earlier values survive when the new text lacks those parameters.
		/// </summary>
		public void ParseDisposition(string value) {
			DispositionParams = "";
			ObjectList parameters = ContentParameter.ParseParameters(value);
			for (int index = 0; index < parameters.Size(); index++) {
				ContentParameter parameter = (ContentParameter)parameters.ItemAt(index);
				bool other = !parameter.MatchesName("filename");
				if (!other) {
					FileName = HeaderBlock.Unfold(parameter.GetValue());
					FileName = ApplyFileNamePolicy(FileName);
				}
				else {
					other = !parameter.MatchesName("name");
					if (!other) {
						Name = HeaderBlock.Unfold(parameter.GetValue());
					}
					else {
						if (DispositionParams.Length > 0) {
							DispositionParams += "; ";
						}
						DispositionParams += parameter.ToString();
					}
				}
			}
		}

		/// <summary>
		/// The file name is changed only when an engine is attached and reports that it sanitizes
		/// file names.
		/// </summary>
		private string ApplyFileNamePolicy(string fileName) {
			if (engine == null || !engine.SanitizesFilenames()) {
				return fileName;
			}
			return SanitizeFileName(fileName);
		}

		public static string SanitizeFileName(string fileName) {
			TextBuffer buffer = new TextBuffer(fileName);
			for (int index = 0; index < buffer.GetLength(); index++) {
				char ch = buffer.CharAt(index);
				bool replace = false;
				bool check = ch < '\0' || ch > '\u001f';
				if (!check) {
					replace = true;
				}
				check = replace;
				if (!check) {
					for (int pos = 0; pos < invalidFileNameChars.Length; pos++) {
						check = !(invalidFileNameChars[pos] == ch);
						if (!check) {
							replace = true;
							break;
						}
					}
				}
				check = !replace;
				if (!check) {
					buffer.SetCharAt(index, '_');
				}
			}
			return buffer.GetText();
		}

		public string GetDispositionHeader() {
			return BuildDispositionHeader();
		}

		public void SetContentId(string value) {
			ContentIdentifier = value;
		}

		public string GetContentId() {
			return ContentIdentifier;
		}

		/// <summary>
		/// Uses the same split rule as SetDisposition: the text before the first ';' becomes
		/// MimeType and the rest goes to ParseContentType.
		/// </summary>
		public void SetContentType(string value) {
			int separator = value.IndexOf(";");
			if (separator > 0) {
				MimeType = ByteSegments.Slice(value, 0, separator);
				ParseContentType(ByteSegments.Slice(value, separator + 1));
			}
			else {
				MimeType = value;
			}
		}

		public string GetContentType() {
			return MimeType;
		}

		public string GetContentTypeHeader() {
			return BuildContentTypeHeader();
		}

		/// <summary>
		/// Resets the parameter text and Charset, then routes name to Name (unfolded) and boundary
		/// to Boundary (as given). Everything else is kept in order. For example, "charset=utf-8;
		/// boundary=x" sets Boundary "x" and Charset "utf-8", and keeps the charset parameter in
		/// ContentTypeParams.
		/// </summary>
		public void ParseContentType(string value) {
			ContentTypeParams = "";
			Charset = "";
			ObjectList parameters = ContentParameter.ParseParameters(value);
			for (int index = 0; index < parameters.Size(); index++) {
				ContentParameter parameter = (ContentParameter)parameters.ItemAt(index);
				bool other = !parameter.MatchesName("name");
				if (!other) {
					Name = HeaderBlock.Unfold(parameter.GetValue());
				}
				else {
					other = !parameter.MatchesName("boundary");
					if (!other) {
						Boundary = parameter.GetValue();
					}
					else {
						if (ContentTypeParams.Length > 0) {
							ContentTypeParams += "; ";
						}
						ContentTypeParams += parameter.ToString();
						other = !parameter.MatchesName("charset");
						if (!other) {
							Charset = parameter.GetValue();
						}
					}
				}
			}
		}

		/// <summary>
		/// An out-of-range index is stored as given but clears TransferEncoding.
		/// </summary>
		public void SetEncodingIndex(int index) {
			EncodingIndex = index;
			TransferEncoding = ((index >= 0 && index < encodingNames.Length) ? encodingNames[index] : "");
		}

		public int GetEncodingCode() {
			return EncodingIndex;
		}

		/// <summary>
		/// Matches case-insensitively, so "BASE64" gives index 2. An unlisted name is kept as text
		/// with index -1.
		/// </summary>
		public void SetEncodingName(string value) {
			TransferEncoding = value;
			EncodingIndex = -1;
			for (int index = 0; index < encodingNames.Length; index++) {
				bool other = !ByteSegments.EqualsIgnoreCase(encodingNames[index], value);
				if (!other) {
					EncodingIndex = index;
					break;
				}
			}
		}

		public string GetTransferEncoding() {
			return TransferEncoding;
		}

		public virtual void SetFileName(string value) {
			ApplyFileName(value);
		}

		/// <summary>
		/// Guesses the type from the lowercased extension only when no MimeType is set and the name
		/// contains a dot. For example, "Report.PDF" gives application/pdf with base64, while an
		/// unknown extension or "a." gives application/octet-stream. Lookup errors are swallowed,
		/// and DispositionParams is always cleared.
		/// </summary>
		private void ApplyFileName(string fileName) {
			FileName = fileName;
			int dot = fileName.LastIndexOf('.');
			bool skip = MimeType.Length != 0 || !(dot > -1);
			if (!skip) {
				try {
					string extension = ByteSegments.Slice(fileName, dot + 1).ToLower();
					string[] entry = (string[])ThreadWaiter.Get(extensionTypes, extension);
					if (entry != null) {
						SetContentType(entry[0]);
						SetEncodingName(entry[1]);
					}
					else {
						SetContentType("application/octet-stream");
					}
				} catch (Exception) {
				}
			}
			DispositionParams = "";
		}

		public virtual string ReadFileName() {
			return FileName;
		}

		public virtual void SetName(string value) {
			Name = value;
		}

		public string GetName() {
			return Name;
		}

		public void LoadHeaders(ObjectList headers) {
			ParseHeaders(headers, true);
		}

		public void ParseHeaders(ObjectList headers, bool apply) {
			ApplyHeaders(headers, apply, false);
		}

		/// <summary>
		/// Both lists are cleared first. With apply set, recognized Content-* fields also update
		/// the matching properties. Every header is then added to Headers in its original order.
		/// </summary>
		public void ApplyHeaders(ObjectList headers, bool apply, bool keepVersion) {
			ExtraHeaders.Clear();
			Headers.Clear();
			for (int index = 0; index < headers.Size(); index++) {
				HeaderValue header = (HeaderValue)headers.ItemAt(index);
				bool standard = true;
				bool other = !header.HasName("Content-Type");
				if (!other) {
					other = !apply;
					if (!other) {
						SetContentType(header.GetValue());
					}
				}
				else {
					other = !header.HasName("Content-ID");
					if (!other) {
						other = !apply;
						if (!other) {
							SetContentId(header.GetValue());
						}
					}
					else {
						other = !header.HasName("Content-Disposition");
						if (!other) {
							other = !apply;
							if (!other) {
								SetDisposition(header.GetValue());
							}
						}
						else {
							other = !header.HasName("Content-Transfer-Encoding");
							if (!other) {
								other = !apply;
								if (!other) {
									SetEncodingName(header.GetValue());
								}
							}
							else {
								other = (header.HasName("MIME-Version") && !keepVersion);
								if (!other) {
									standard = true;
								}
							}
						}
					}
				}
				other = !standard;
				if (!other) {
					Headers.Add(header);
				}
				else {
					ExtraHeaders.Append(header);
				}
			}
		}

		/// <summary>
		/// Headers are built only when the list is empty. Once it is filled, later property changes
		/// do not appear in it until the list is cleared.
		/// </summary>
		public ObjectList GetHeaders() {
			if (Headers.Size() == 0) {
				BuildHeaders();
			}
			return Headers;
		}

		/// <summary>
		/// Parses raw header text into a fresh list and then applies it through LoadHeaders, so
		/// recognized fields update the properties.
		/// </summary>
		public void ParseHeaderText(string text) {
			ObjectList headers = new ObjectList();
			HeaderBlock.ParseHeaders(headers, text);
			LoadHeaders(headers);
		}

		public string GetHeaderText() {
			return HeaderBlock.Serialize(GetHeaders());
		}

		public void SetText(string path) {
			AssignText(path, false);
		}

		/// <summary>
		/// A null path only clears FilePath. Otherwise, existing in-memory content is dropped
		/// together with its type and encoding. Unless force is set, a type or encoding that is
		/// still present blocks the defaults. The defaults are base64, the file name as Name,
		/// disposition "attachment" and a type from the extension. With force set, an existing
		/// MimeType still stops ApplyFileName from guessing the type.
		/// </summary>
		public void AssignText(string path, bool force) {
			bool isNull = path == null;
			if (isNull) {
				FilePath = "";
			}
			else {
				FilePath = path;
				bool empty = Content.Length == 0;
				if (!empty) {
					Content = ClientContext.EmptyBytes;
					TransferEncoding = "";
					MimeType = "";
				}
				bool keep = !force && (TransferEncoding.Length != 0 || MimeType.Length != 0);
				if (!keep) {
					string fileName = new FileReference(path).GetFileName();
					SetEncodingIndex(2);
					SetName(fileName);
					SetDisposition("attachment");
					ApplyFileName(fileName);
				}
			}
		}

		/// <summary>
		/// Passes pathOnly=true so an unloaded part needs only its path resolved by the engine.
		/// </summary>
		public string GetFilePath() {
			EnsureLoaded(true);
			return FilePath;
		}

		public void SetContentSegment(byte[] buffer, int offset, int count) {
			SetContentBytes(ByteSegments.SubArray(buffer, offset, count));
		}

		/// <summary>
		/// Null becomes an empty array. A previously set file path is cleared along with its name,
		/// disposition, type and encoding, so the bytes replace the file. When neither type nor
		/// encoding is set, the bytes are scanned from the end. A control byte other than CR, LF or
		/// TAB gives application/octet-stream with base64. Otherwise, any byte above '~' gives
		/// quoted-printable, and pure ASCII text gives base64; both of these get text/plain.
		/// </summary>
		public void SetContentBytes(byte[] content) {
			Content = ((content != null) ? content : ClientContext.EmptyBytes);
			bool keep = FilePath.Length == 0;
			if (!keep) {
				FilePath = "";
				SetName("");
				SetDisposition("");
				SetFileName("");
				TransferEncoding = "";
				MimeType = "";
			}
			keep = (TransferEncoding.Length > 0 || MimeType.Length > 0);
			if (!keep) {
				bool highBit = false;
				bool binary = false;
				for (int index = Content.Length - 1; index >= 0; index--) {
					char ch = (char)Content[index];
					keep = !(ch < ' ' && ch != '\r' && ch != '\n' && ch != '\t');
					if (!keep) {
						highBit = false;
						binary = true;
						break;
					}
					keep = ch <= '~';
					if (!keep) {
						highBit = true;
					}
				}
				SetEncodingIndex(highBit ? 1 : 2);
				MimeType = (binary ? "application/octet-stream" : "text/plain");
			}
			IsLoaded = true;
		}

		public byte[] GetContentBytes() {
			EnsureLoaded(false);
			return Content;
		}

		/// <summary>
		/// Runs the decode at most once, because the engine is detached afterwards. A charset the
		/// part already has takes priority over the engine's. After loading, StreamOffset is reset
		/// to 0 and KnownLength is set to the decoded content length.
		/// </summary>
		private void EnsureLoaded(bool pathOnly) {
			bool loaded = IsLoaded || engine == null;
			if (!loaded) {
				engine.DecodePart(this, pathOnly);
				IsLoaded = true;
				loaded = !ByteSegments.IsEmpty(Charset);
				if (!loaded) {
					Charset = engine.GetCharset();
				}
				engine = null;
				StreamOffset = 0L;
				KnownLength = Content.Length;
			}
		}

		/// <summary>
		/// An unloaded part reports KnownLength, which may be -1. A loaded part is checked in this
		/// order: the source's Available() (0 if it throws), the file length, the content length, a
		/// positive KnownLength, and finally 0.
		/// </summary>
		public int GetContentLength() {
			bool f = IsLoaded;
			int result;
			if (!f) {
				result = (int)KnownLength;
			}
			else {
				f = (Source != null);
				if (!f) {
					f = (FilePath.Length > 0);
					if (!f) {
						f = (Content != null && Content.Length > 0);
						if (!f) {
							f = (KnownLength > 0L);
							if (!f) {
								result = 0;
							}
							else {
								result = (int)KnownLength;
							}
						}
						else {
							result = Content.Length;
						}
					}
					else {
						result = (int)new FileReference(FilePath).GetLength();
					}
				}
				else {
					try {
						result = Source.Available();
					} catch (Exception) {
						result = 0;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Defaults to base64 (index 2) only when no transfer encoding has been chosen yet.
		/// </summary>
		public void AssignSource(MessageStreamAdapter source) {
			Source = source;
			if (TransferEncoding.Length == 0) {
				SetEncodingIndex(2);
			}
		}

		/// <summary>
		/// Remembers the destination and writes the fully loaded content bytes. An IOException is
		/// rethrown as an EngineException that carries the original message.
		/// </summary>
		public void SaveTo(MessageStreamAdapter destination) {
			Destination = destination;
			try {
				destination.Write(GetContentBytes());
			} catch (IOException ex) {
				throw new EngineException(304, "Cannot write to file: " + EngineException.MessageOf(ex));
			}
		}

		/// <summary>
		/// Puts the boundary first, quoted unless the engine asks for an unquoted boundary, then
		/// the quoted name, then the remaining parameters. For example, Boundary "b1" and Name
		/// "a.txt" give boundary="b1"; name="a.txt".
		/// </summary>
		protected internal virtual string BuildContentTypeHeader() {
			TextBuffer buffer = new TextBuffer();
			if (Boundary.Length > 0) {
				if (engine == null || !engine.UnquotedBoundary()) {
					buffer.Append("boundary=\"" + Boundary + "\"");
				}
				else {
					buffer.Append("boundary=" + Boundary);
				}
			}
			if (Name.Length > 0) {
				if (buffer.GetLength() > 0) {
					buffer.Append("; ");
				}
				buffer.Append("name=\"" + Name + "\"");
			}
			if (ContentTypeParams.Length > 0) {
				if (buffer.GetLength() > 0) {
					buffer.Append("; ");
				}
				buffer.Append(ContentTypeParams);
			}
			return buffer.GetText();
		}

		/// <summary>
		/// Puts the quoted name, then the quoted filename, then the remaining parameters, separated
		/// by "; ". The disposition type itself is added by BuildHeaders.
		/// </summary>
		protected internal virtual string BuildDispositionHeader() {
			string name = Name;
			string fileName = FileName;
			TextBuffer buffer = new TextBuffer();
			if (name.Length > 0) {
				buffer.Append("name=\"" + name + "\"");
			}
			if (fileName.Length > 0) {
				if (buffer.GetLength() > 0) {
					buffer.Append("; ");
				}
				buffer.Append("filename=\"" + fileName + "\"");
			}
			if (DispositionParams.Length > 0) {
				if (buffer.GetLength() > 0) {
					buffer.Append("; ");
				}
				buffer.Append(DispositionParams);
			}
			return buffer.GetText();
		}

		/// <summary>
		/// Field order is Content-Id, Content-Disposition, Content-Type, Content-Transfer-Encoding,
		/// then ExtraHeaders. Each field is emitted only when its value is non-empty, and
		/// parameters are joined to the value with "; ".
		/// </summary>
		protected internal virtual void BuildHeaders() {
			Headers.Clear();
			string contentId = GetContentId();
			if (contentId.Length > 0) {
				Headers.Append(new HeaderValue("Content-Id", contentId));
			}
			string disposition = GetDisposition();
			if (disposition.Length > 0) {
				string dispositionParams = GetDispositionHeader();
				if (dispositionParams.Length > 0) {
					disposition = disposition + "; " + dispositionParams;
				}
				Headers.Append(new HeaderValue("Content-Disposition", disposition));
			}
			string contentType = GetContentType();
			if (contentType.Length > 0) {
				string typeParams = GetContentTypeHeader();
				if (typeParams.Length > 0) {
					contentType = contentType + "; " + typeParams;
				}
				Headers.Append(new HeaderValue("Content-Type", contentType));
			}
			string encoding = GetTransferEncoding();
			if (encoding.Length > 0) {
				Headers.Append(new HeaderValue("Content-Transfer-Encoding", encoding));
			}
			for (int index = 0; index < ExtraHeaders.Size(); index++) {
				HeaderValue header = (HeaderValue)ExtraHeaders.ItemAt(index);
				Headers.Append(header);
			}
		}

		public MessageStreamAdapter GetSource() {
			return Source;
		}

		public MessageStreamAdapter GetDestination() {
			return Destination;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the header lists, the Content array and the
		/// stream adapters are shared with the clone.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}

		/// <summary>
		/// Returns a charset name rather than text. The stored Charset is used unless it is empty
		/// and detection is on. In that case the content is loaded and, if non-empty, the charset
		/// is detected from the bytes.
		/// </summary>
		public override string GetContentText() {
			bool useCharset = !ByteSegments.IsEmpty(Charset) || !DetectsCharset();
			if (!useCharset) {
				byte[] content = GetContentBytes();
				useCharset = (content == null || !(content.Length > 0));
				if (!useCharset) {
					return ByteSegments.DetectCharset(content);
				}
			}
			return Charset;
		}

		private static char[] invalidFileNameChars = new char[] {
			'\\',
			'/',
			'"',
			':',
			'?',
			'*',
			'<',
			'>',
			'|'
		};

		/// <summary>
		/// Keyed by lowercase extension and filled by AddExtension in the static constructor.
		/// </summary>
		private static Hashtable extensionTypes = new Hashtable();
	}

    /// <summary>
    /// MimePart variant for attachments whose disposition type is set to "attachment" at the end of
    /// every constructor.
    /// </summary>
    internal sealed class AttachmentPart : MimePart {
		public AttachmentPart() : this("", "", null, "") {
		}

		public AttachmentPart(string filePath) : this(filePath, "", null, "") {
		}

		public AttachmentPart(string name, string filePath) : this(filePath, name, null, "") {
		}

		public AttachmentPart(string name, MessageStreamAdapter source) : this("", name, source, "") {
		}

		public AttachmentPart(string name, MessageStreamAdapter source, string encoding) : this("", name, source, encoding) {
		}

		/// <summary>
		/// Setting an encoding first makes the later SetText keep that encoding, so no name,
		/// disposition or type is derived from the path. SetName runs before SetSource so the
		/// stream's file name can be taken from the name. The disposition is set last, after any
		/// earlier setter.
		/// </summary>
		public AttachmentPart(string filePath, string name, MessageStreamAdapter source, string encoding) {
			if (encoding.Length > 0) {
				SetEncodingName(encoding);
			}
			if (filePath.Length > 0) {
				SetFilePath(filePath);
			}
			if (name.Length > 0) {
				SetName(name);
			}
			if (source != null) {
				SetSource(source);
			}
			SetDisposition("attachment");
		}

		/// <summary>
		/// Hides the base method and returns the loaded file path, not a parameter string.
		/// </summary>
		public new string GetContentTypeHeader() {
			return GetFilePath();
		}

		public MessageStreamAdapter GetSourceStream() {
			return GetSource();
		}

		/// <summary>
		/// With a stream attached, the name is also used as the file name, which can set the
		/// content type from its extension.
		/// </summary>
		public override void SetName(string value) {
			base.SetName(value);
			if (GetSourceStream() != null) {
				SetFileName(value);
			}
		}

		public void SetFilePath(string path) {
			SetText(path);
		}

		/// <summary>
		/// The file name is taken from the current Name before the stream is assigned. AssignSource
		/// then defaults to base64 if no encoding is set.
		/// </summary>
		public void SetSource(MessageStreamAdapter source) {
			if (source != null) {
				SetFileName(GetName());
			}
			AssignSource(source);
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}
}
