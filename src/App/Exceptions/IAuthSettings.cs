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
		public string V = "";
		private string partialLine = "";
		private bool lineReady = false;
		protected internal int oh = 0;
		protected internal string od = "";
		protected internal MessageStreamAdapter of;
		private Stream outputFile;
		protected internal string M = "";
		protected internal MessageStreamAdapter oc;
		protected internal TransferProgress[] oi = new TransferProgress[] {new TransferProgress(), new TransferProgress()};
		protected internal long h = 0;
		protected internal int bodyCaptureSize = 65536;

		protected IAuthSettings(object owner, object syncRoot) : base(syncRoot) {
			SetEventSink(owner);
			ResetMode();
		}

		public string GetLastReply() {
			return V;
		}

		/// <summary>
		///   Begins an action: clears the pending error; the engine belongs to the calling thread.
		/// </summary>
		public new void C() {
			il = null;
			D = Thread.CurrentThread;
			s(0);
		}

		/// <summary>
		///   Sends a line (none when null) and reads one reply line into V.
		/// </summary>
		public void F(string line, string eol) {
			if (line != null) H(line + eol);
			ReadResponseBody();
		}

		internal virtual void ReadResponseBody() {
			lineReady = false;
			while (!lineReady) Up();
		}

		public override void OnDataReceived(byte[] data, bool lineEnd) {
			partialLine += ReadBytes(data, 0, data.Length);
			if (!lineEnd) return;
			V = partialLine;
			partialLine = "";
			lineReady = true;
		}

		public virtual void HandleCode(int code) {
			oh = code;
		}

		public int GetAuthMechanism() {
			return oh;
		}

		/// <summary>
		///   The CRAM-MD5 response to a base64 challenge: base64 of the user, a space and the hex HMAC-MD5.
		/// </summary>
		public byte[] Q(byte[] challenge, string user, string password) {
			byte[] digest = new HMACMD5(Encoding.UTF8.GetBytes(password)).ComputeHash(ByteSegments.FromBase64(ByteSegments.Latin1String(challenge)));
			string response = user + " " + ByteSegments.Latin1String(ByteSegments.EncodeBytes(8, digest));
			return ByteSegments.EncodeBytes(1, Encoding.UTF8.GetBytes(response));
		}

		/// <summary>
		///   The last GSSAPI step: needs the platform's Kerberos provider, which is not available here.
		/// </summary>
		public string L(string challenge, string user) {
			throw new EngineException(111, "Kerberos authentication is not available on this platform.");
		}

		public string GetLocalFile() {
			return od;
		}

		public void SetLocalFile(string value) {
			od = (value == null) ? "" : value;
			if (od.Length > 0) of = null;
		}

		public void v(MessageStreamAdapter stream) {
			of = stream;
		}

		public bool u() {
			return od.Length > 0 || of != null;
		}

		/// <summary>
		///   Opens the local file for a download, from the given offset.
		/// </summary>
		public void y(long offset) {
			g();
			try {
				outputFile = FileReference.OpenStream(od, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.Read);
				outputFile.SetLength(offset);
				outputFile.Position = offset;
			} catch (Exception e) {
				throw new EngineException(e, 304, "Cannot write to file " + od + ": " + e.Message);
			}
		}

		/// <summary>
		///   Appends downloaded data and its EOL to the local file or the output stream.
		/// </summary>
		public void b(byte[] data, byte[] eol) {
			try {
				if (outputFile != null) {
					outputFile.Write(data, 0, data.Length);
					outputFile.Write(eol, 0, eol.Length);
				} else if (of != null) {
					of.Write(data, 0, data.Length);
					of.Write(eol, 0, eol.Length);
				}
			} catch (IOException e) {
				throw new EngineException(e, 304, "Cannot write the output: " + e.Message);
			}
		}

		public new void g() {
			if (outputFile != null) {
				outputFile.Close();
				outputFile = null;
			} else if (of != null) {
				of.Flush();
			}
		}

		public void d(string file) {
			M = (file == null) ? "" : file;
			if (M.Length > 0) oc = null;
		}

		public string GetAttachedFile() {
			return M;
		}

		public long y() {
			if (oc == null) return (M.Length > 0) ? new FileReference(M).GetLength() : 0;
			oc = new MemoryStream(MimeEngine.ReadAll(oc));
			return ((Stream)oc).Length;
		}

		public void g(MessageStreamAdapter source) {
			oc = source;
		}

		public virtual void HandleTransfer(int direction, long bytes, byte[] text) {
		}

		/// <summary>
		///   Sends message data (dot-stuffed), to the spool when one is given, else to the server.
		/// </summary>
		public void f(byte[] data, int dataType, MessageStreamAdapter spool) {
			data = DotStuff(data);
			if (spool != null) {
				spool.Write(data);
			} else {
				Send(data, 0, data.Length);
			}
			h += data.Length;
			if (dataType == 2) HandleTransfer(0, h, data);
		}

		/// <summary>
		///   Sends a file's contents (or the attached stream's) as message data; mode 1 normalises line ends,
		///   and a CRLF follows when asked.
		/// </summary>
		public void C(string file, int dataType, int mode, bool appendCrLf, MessageStreamAdapter spool) {
			byte[] data;
			try {
				data = (oc != null) ? MimeEngine.ReadAll(oc) : File.ReadAllBytes(file);
			} catch (Exception e) {
				throw new EngineException(e, 305, "Cannot read file " + file + ": " + e.Message);
			}
			if (mode == 1) data = BufferHelper.NormalizeLineBreaks(new ByteBuffer().SetBytes(data)).ToArray();
			if (appendCrLf) data = new ByteBuffer().SetBytes(data).Append(ClientContext.hy).ToArray();
			f(data, dataType, spool);
		}

		/// <summary>
		///   Sends text as it is, to the spool when one is given, else to the server.
		/// </summary>
		public void C(string text, MessageStreamAdapter spool) {
			byte[] data = a.Encode(text);
			if (spool != null) spool.Write(data);
			else Send(data, 0, data.Length);
		}

		/// <summary>
		///   Sends raw bytes to the server.
		/// </summary>
		public void e(byte[] buffer, int offset, int count, int dataType) {
			Send(buffer, offset, count);
			h += count;
			if (dataType == 2) HandleTransfer(0, h, ByteSegments.SubArray(buffer, offset, count));
		}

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
		public static string X(string value) {
			if (value == null || value.Length == 0) return "";
			string text = value.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
			return text.EndsWith("\r\n") ? text : text + "\r\n";
		}
	}
}
