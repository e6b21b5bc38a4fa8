using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace App.Exceptions {
	/// <summary>
	///   The mail-protocol client: the last reply line, commands and replies, authentication helpers,
	///   the local file or stream that receives a download, the attached file an upload appends, and progress.
	/// </summary>
	internal abstract class IAuthSettings : ISslSettings {
		public string lastReply = "";
		private string partialLine = "";
		private bool lineReady = false;
		protected internal int authMechanism = 0;
		protected internal string localFile = "";
		protected internal MessageStreamAdapter outputStream;
		private Stream outputFile;
		protected internal string attachedFile = "";
		protected internal MessageStreamAdapter attachedStream;
		protected internal TransferProgress[] transferProgress = new TransferProgress[] {new TransferProgress(), new TransferProgress()};
		protected internal long bytesSent = 0;
		protected internal int bodyCaptureSize = 65536;

		protected IAuthSettings(object owner, object syncRoot) : base(syncRoot) {
			SetEventSink(owner);
			// ResetMode is virtual, so an override runs here, before the body of the derived
			// constructor.
			ResetMode();
		}

		public string GetLastReply() {
			return lastReply;
		}

		/// <summary>
		///   Begins an action: clears the pending error; the engine belongs to the calling thread.
		/// </summary>
		public void BeginAction() {
			pendingError = null;
			ownerThread = Thread.CurrentThread;
			MarkActivity(0);
		}

		/// <summary>
		///   Sends a line (none when null) and reads one reply line into lastReply.
		/// </summary>
		public void SendAndReceive(string line, string eol) {
			if (line != null) Send(line + eol);
			ReadResponseBody();
		}

		internal virtual void ReadResponseBody() {
			// Cleared first, so a line delivered by an earlier call cannot end this wait; pieces
			// of an over-long line keep the loop going until the EOL arrives.
			lineReady = false;
			while (!lineReady) ReceiveNext();
		}

		public override void OnDataReceived(byte[] data, bool lineEnd) {
			// Pieces of a line longer than the line limit collect here; lastReply changes only
			// once the whole line is in.
			partialLine += ReadBytes(data, 0, data.Length);
			if (!lineEnd) return;
			lastReply = partialLine;
			partialLine = "";
			lineReady = true;
		}

		public virtual void SetAuthMechanism(int code) {
			authMechanism = code;
		}

		public int GetAuthMechanism() {
			return authMechanism;
		}

		/// <summary>
		///   The CRAM-MD5 response to a base64 challenge: base64 of the user, a space and the hex HMAC-MD5.
		/// </summary>
		public byte[] CramMd5Response(byte[] challenge, string user, string password) {
			// The challenge is base64 text, decoded before hashing, and the HMAC key is the UTF-8
			// password. The 16-byte digest becomes 32 hex characters, so a 3-character user gives
			// a 36-byte response, or 48 base64 characters.
			byte[] digest = new HMACMD5(Encoding.UTF8.GetBytes(password)).ComputeHash(ByteSegments.FromBase64(ByteSegments.Latin1String(challenge)));
			string response = user + " " + ByteSegments.Latin1String(ByteSegments.EncodeBytes(8, digest));
			return ByteSegments.EncodeBytes(1, Encoding.UTF8.GetBytes(response));
		}

		/// <summary>
		///   The last GSSAPI step: needs the platform's Kerberos provider, which is not available here.
		/// </summary>
		public string KerberosResponse(string challenge, string user) {
			throw new EngineException(111, "Kerberos authentication is not available on this platform.");
		}

		public string GetLocalFile() {
			return localFile;
		}

		public void SetLocalFile(string value) {
			localFile = (value == null) ? "" : value;
			// A file name wins over a stream; an empty name leaves the stream as it was.
			if (localFile.Length > 0) outputStream = null;
		}

		public void SetOutputStream(MessageStreamAdapter stream) {
			outputStream = stream;
		}

		public bool HasOutput() {
			return localFile.Length > 0 || outputStream != null;
		}

		/// <summary>
		///   Opens the local file for a download, from the given offset.
		/// </summary>
		public void OpenLocalFile(long offset) {
			CloseOutput();
			try {
				// A positive offset resumes an existing file: SetLength drops whatever lies past
				// the offset, or pads a shorter file, so writing continues exactly there. Offset 0
				// starts an empty file.
				outputFile = FileReference.OpenStream(localFile, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.Read);
				outputFile.SetLength(offset);
				outputFile.Position = offset;
			} catch (Exception e) {
				throw new EngineException(e, 304, "Cannot write to file " + localFile + ": " + e.Message);
			}
		}

		/// <summary>
		///   Appends downloaded data and its EOL to the local file or the output stream.
		/// </summary>
		public void WriteOutput(byte[] data, byte[] eol) {
			try {
				// The file wins when both are set; with neither, the data is dropped.
				if (outputFile != null) {
					outputFile.Write(data, 0, data.Length);
					outputFile.Write(eol, 0, eol.Length);
				} else if (outputStream != null) {
					outputStream.Write(data, 0, data.Length);
					outputStream.Write(eol, 0, eol.Length);
				}
			} catch (IOException e) {
				throw new EngineException(e, 304, "Cannot write the output: " + e.Message);
			}
		}

		public void CloseOutput() {
			if (outputFile != null) {
				outputFile.Close();
				outputFile = null;
			} else if (outputStream != null) {
				outputStream.Flush();
			}
		}

		public void SetAttachedFile(string file) {
			attachedFile = (file == null) ? "" : file;
			if (attachedFile.Length > 0) attachedStream = null;
		}

		public string GetAttachedFile() {
			return attachedFile;
		}

		public long GetAttachedSize() {
			if (attachedStream == null) return (attachedFile.Length > 0) ? new FileReference(attachedFile).GetLength() : 0;
			// Reading the stream consumes it, so it is replaced by an in-memory copy of its bytes,
			// which SendFile then reads again.
			attachedStream = new MemoryStream(MimeEngine.ReadAll(attachedStream));
			return ((Stream)attachedStream).Length;
		}

		public void SetAttachedStream(MessageStreamAdapter source) {
			attachedStream = source;
		}

		public virtual void HandleTransfer(int direction, long bytes, byte[] text) {
		}

		/// <summary>
		///   Sends message data (dot-stuffed), to the spool when one is given, else to the server.
		/// </summary>
		public void SendData(byte[] data, int dataType, MessageStreamAdapter spool) {
			// Stuffing comes first, so the spool and bytesSent both see the stuffed bytes;
			// bytesSent can exceed the source size.
			data = DotStuff(data);
			if (spool != null) {
				spool.Write(data);
			} else {
				Send(data, 0, data.Length);
			}
			bytesSent += data.Length;
			if (dataType == 2) HandleTransfer(0, bytesSent, data);
		}

		/// <summary>
		///   Sends a file's contents (or the attached stream's) as message data; mode 1 normalises line ends,
		///   and a CRLF follows when asked.
		/// </summary>
		public void SendFile(string file, int dataType, int mode, bool appendCrLf, MessageStreamAdapter spool) {
			byte[] data;
			try {
				// An attached stream wins over the file name, which then only appears in the error
				// message.
				data = (attachedStream != null) ? MimeEngine.ReadAll(attachedStream) : File.ReadAllBytes(file);
			} catch (Exception e) {
				throw new EngineException(e, 305, "Cannot read file " + file + ": " + e.Message);
			}
			if (mode == 1) data = BufferHelper.NormalizeLineBreaks(new ByteBuffer().SetBytes(data)).ToArray();
			// The CRLF is added after normalising, and before SendData stuffs dots.
			if (appendCrLf) data = new ByteBuffer().SetBytes(data).Append(ClientContext.CrLf).ToArray();
			SendData(data, dataType, spool);
		}

		/// <summary>
		///   Sends text as it is, to the spool when one is given, else to the server.
		/// </summary>
		public void SendText(string text, MessageStreamAdapter spool) {
			// No dot-stuffing and no byte count here, unlike SendData.
			byte[] data = codec.Encode(text);
			if (spool != null) spool.Write(data);
			else Send(data, 0, data.Length);
		}

		/// <summary>
		///   Sends raw bytes to the server.
		/// </summary>
		public void SendRaw(byte[] buffer, int offset, int count, int dataType) {
			Send(buffer, offset, count);
			bytesSent += count;
			if (dataType == 2) HandleTransfer(0, bytesSent, ByteSegments.SubArray(buffer, offset, count));
		}

		/// <summary>
		/// Doubles a '.' that starts a line: "a\n.b" becomes "a\n..b". Only LF ends a line, and the
		/// first byte of every call counts as a line start.
		/// </summary>
		private static byte[] DotStuff(byte[] data) {
			ByteBuffer result = new ByteBuffer();
			bool lineStart = true;
			foreach (byte value in data) {
				if (lineStart && value == '.') result.AppendByte('.');
				result.AppendByte(value);
				lineStart = (value == 10);
			}
			return result.ToArray();
		}

		/// <summary>
		///   Normalises an OtherHeaders block to CRLF-terminated lines (a leading CRLF is kept).
		/// </summary>
		public static string NormalizeHeaders(string value) {
			if (value == null || value.Length == 0) return "";
			// CRLF is folded to LF first, or it would become two line breaks; then lone CR and
			// every LF become CRLF: "A\rB\nC" gives "A\r\nB\r\nC\r\n".
			string text = value.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
			return text.EndsWith("\r\n") ? text : text + "\r\n";
		}
	}
}
