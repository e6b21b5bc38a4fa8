using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace App.Exceptions {
	/// <summary>
	///   The TCP client under every protocol engine: connection, remote and local host, line and raw
	///   reading, sending, the SSL start mode and the firewall setting.
	/// </summary>
	internal abstract class ISslSettings : ITimeoutSettings, TransportStream, SslEventHandlers {
		private Socket socket;
		private Stream stream;
		private string remoteHost = "";
		private int remotePort = 0;
		private string localHost = "";
		private FirewallSettings firewall = new FirewallSettings();
		private CertificateHandle sslCert;
		private CertificateHandle sslAcceptServerCert;
		protected internal CertificateHandle sslServerCert;
		private byte[] lineEnd = ClientContext.CrLf;
		/// <summary>
		/// A line that grows past this many bytes without its EOL is delivered in pieces of this
		/// size.
		/// </summary>
		private int lineLimit = 2048;
		private int bufferSize = 0;
		/// <summary>
		/// Grows as needed; only the first receivedLength bytes are valid, and with TLS on they are
		/// decrypted data.
		/// </summary>
		private byte[] received = new byte[0];
		private int receivedLength = 0;
		private bool interrupted = false;
		private ISecureChannel channel;
		private bool handshakeDone = false;
		private CodedException handshakeError;
		protected internal object eventSink;
		protected internal int defaultPort = 0;
		protected internal bool sslEnabled = false;
		protected internal bool kerberosAuth = false;
		protected internal int sslStartMode = 3;
		protected internal ReceiveBuffer receiveBuffer = new ReceiveBuffer();

		protected ISslSettings(object syncRoot) : base(syncRoot) {
		}

		public virtual void SetEventSink(object owner) {
			eventSink = owner;
		}

		public override void FireError(int code, string description) {
			IConnectionEventSink sink = eventSink as IConnectionEventSink;
			if (sink != null) sink.FireError(code, description);
		}

		public virtual void LogTrail(int direction, string text) {
		}

		public virtual void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
		}

		public virtual void OnConnected(int statusCode, string description) {
		}

		public virtual void OnDisconnected(int statusCode, string description) {
		}

		public virtual void OnStartTransfer(int direction) {
		}

		public virtual void OnEndTransfer(int direction) {
		}

		/// <summary>
		///   A received line (lineEnd true) or a piece of a line longer than the line limit, without the EOL.
		/// </summary>
		public abstract void OnDataReceived(byte[] data, bool lineEnd);

		/// <summary>
		///   The action is interrupted or the connection dropped.
		/// </summary>
		public virtual void OnConnectionClosed() {
		}

		protected internal virtual string ReadBytes(byte[] buffer, int index, int count) {
			return ByteSegments.Latin1String(ByteSegments.SubArray(buffer, index, count));
		}

		protected internal virtual int GetAvailableBytes() {
			return receivedLength;
		}

		internal virtual void ResetMode() {
			sslStartMode = 3;
		}

		public bool IsConnected() {
			return socket != null;
		}

		public void SetConnected(bool value) {
			if (value && !IsConnected()) OpenConnection();
			else if (!value && IsConnected()) CloseConnection(false);
		}

		public string GetRemoteHost() {
			return remoteHost;
		}

		public void SetRemoteHost(string value) {
			remoteHost = (value == null) ? "" : value;
		}

		public int GetRemotePort() {
			return remotePort;
		}

		public void SetRemotePort(int value) {
			remotePort = value;
		}

		public string GetLocalHost() {
			return localHost;
		}

		public void SetLocalHost(string value) {
			localHost = (value == null) ? "" : value;
		}

		public FirewallSettings GetFirewall() {
			return firewall;
		}

		public void SetFirewall(FirewallSettings value) {
			firewall = (value == null) ? new FirewallSettings() : value;
		}

		public CertificateHandle GetSslCert() {
			return sslCert;
		}

		public void SetSslCert(CertificateHandle value) {
			sslCert = value;
		}

		public CertificateHandle GetSslAcceptServerCert() {
			return sslAcceptServerCert;
		}

		public void SetSslAcceptServerCert(CertificateHandle value) {
			sslAcceptServerCert = value;
		}

		public CertificateHandle GetSslServerCert() {
			return sslServerCert;
		}

		public int GetSslStartMode() {
			return sslStartMode;
		}

		public void SetSslStartMode(int value) {
			sslStartMode = value;
		}

		public void SetLineEnd(byte[] value) {
			lineEnd = value;
		}

		public byte[] GetLineEnd() {
			return lineEnd;
		}

		public void SetLineLimit(int value) {
			lineLimit = value;
		}

		public void SetBufferSize(int value) {
			bufferSize = value;
		}

		public int GetBufferSize() {
			return bufferSize;
		}

		/// <summary>
		///   Opens the TCP connection to the remote host and port, through the firewall when one is set.
		/// </summary>
		public void OpenConnection() {
			if (remoteHost.Length == 0) throw new EngineException(108, "No remote host specified.");
			int type = firewall.GetProxyType();
			string proxyHost = firewall.GetHost();
			int proxyPort = firewall.GetPort();
			// Autodetection replaces the configured type, host and port; when the system proxy is
			// off or bypasses the host, the connection goes direct.
			if (firewall.GetAutoDetect()) DetectProxy(ref type, ref proxyHost, ref proxyPort);
			string host = (type == 0) ? remoteHost : proxyHost;
			int port = (type == 0) ? remotePort : proxyPort;
			interrupted = false;
			receivedLength = 0;
			MarkActivity(0);
			OnConnectionStatus("RemoteHostResolved", 0, "Resolving " + host + ".", "");
			Socket connecting = null;
			try {
				IPAddress[] addresses = Dns.GetHostAddresses(host);
				// IPv4 is preferred; otherwise the first address is used.
				IPAddress address = Array.Find(addresses, ip => ip.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
				connecting = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				if (localHost.Length > 0) connecting.Bind(new IPEndPoint(IPAddress.Parse(localHost), 0));
				IAsyncResult result = connecting.BeginConnect(address, port, null, null);
				int wait = RemainingTime();
				if (!result.AsyncWaitHandle.WaitOne(wait)) throw new EngineException(201, "Timeout.");
				connecting.EndConnect(result);
				// The stream does not own the socket; CloseSocket closes the socket itself.
				stream = new NetworkStream(connecting, false);
				if (type != 0) {
					OnConnectionStatus("FirewallConnected", 0, "Connected to the firewall " + host + ":" + port + ".", "");
					// Proxy replies are read straight from the socket. The remaining time is
					// clamped at 0, which ReceiveTimeout takes as no limit; values below -1 are
					// rejected.
					connecting.ReceiveTimeout = Math.Max(0, RemainingTime());
					Traverse(type);
				}
			} catch (Exception e) {
				// Any failure leaves socket null, so IsConnected stays false, and OnConnected
				// reports the code before the throw; other exceptions become code 110.
				if (connecting != null) connecting.Close();
				stream = null;
				EngineException error = (e is EngineException) ? (EngineException)e : new EngineException(e, 110, "Cannot connect to " + host + ":" + port + ": " + e.Message);
				OnConnected(error.GetCode(), error.GetDescription());
				throw error;
			}
			// Set only now, so the engine counts as connected only once any firewall has been
			// passed.
			socket = connecting;
			firewall.SetConnected(true);
			OnConnectionStatus("RemoteHostConnected", 0, "Connected to " + remoteHost + ":" + remotePort + ".", "");
			OnConnected(0, "OK");
		}

		/// <summary>
		///   The system proxy (ProxyServer of the Internet Settings): "socks=" is SOCKS4, "https=", "http=" or a
		///   plain host:port a tunnel; none when the proxy is off or the remote host is bypassed.
		/// </summary>
		private void DetectProxy(ref int type, ref string host, ref int port) {
			type = 0;
			if (!ProxySettings.IsProxyEnabled(false) || ProxySettings.IsBypassed(remoteHost, remotePort, null)) return;
			foreach (string entry in ProxySettings.GetProxyServer(false).Split(';')) {
				string value = entry.Trim();
				int equals = value.IndexOf('=');
				// An entry without '=' has no scheme, and Substring(0) keeps the whole entry as
				// host:port.
				string scheme = (equals < 0) ? "" : value.Substring(0, equals).ToLower();
				value = value.Substring(equals + 1);
				int colon = value.LastIndexOf(':');
				if (value.Length == 0 || (scheme.Length > 0 && scheme != "socks" && scheme != "https" && scheme != "http")) continue;
				// SOCKS wins over everything, and a tunnel already chosen yields only to a socks
				// or https entry: "http=p:8080;socks=s:1080" gives SOCKS4 to s, port 1080.
				if (type == 2 || (type == 1 && scheme != "socks" && scheme != "https")) continue;
				type = (scheme == "socks") ? 2 : 1;
				host = (colon < 0) ? value : value.Substring(0, colon);
				// Without a port, 80 for a tunnel and 1080 for SOCKS.
				port = (colon < 0) ? (type == 1 ? 80 : 1080) : int.Parse(value.Substring(colon + 1));
			}
		}

		/// <summary>
		///   Opens the way to the remote host through the firewall: 1 HTTP CONNECT tunnel, 2 SOCKS4, 3 SOCKS5.
		/// </summary>
		private void Traverse(int type) {
			string user = firewall.GetUser();
			if (type == 1) {
				string request = "CONNECT " + remoteHost + ":" + remotePort + " HTTP/1.1\r\nHost: " + remoteHost + ":" + remotePort + "\r\n";
				if (firewall.GetAuthorization().Length > 0) request += "Proxy-Authorization: Basic " + firewall.GetAuthorization() + "\r\n";
				Write(ByteSegments.Latin1Bytes(request + "\r\n"));
				string status = ProxyLine();
				// The status line is kept and the headers are read up to the blank line, so the
				// tunnel starts at the server's first byte.
				while (ProxyLine().Length > 0) {
				}
				string[] words = status.Split(' ');
				if (words.Length < 2 || words[1] != "200") throw new EngineException(212, "Firewall error: " + status);
			} else if (type == 2) {
				IPAddress address = Array.Find(Dns.GetHostAddresses(remoteHost), ip => ip.AddressFamily == AddressFamily.InterNetwork);
				// SOCKS4 takes an IPv4 address, resolved here; version 4, command 1, then the port
				// high byte first: 995 gives 3, 227.
				ByteBuffer request = new ByteBuffer().Append(new byte[] {4, 1, (byte)(remotePort >> 8), (byte)remotePort}).Append(address.GetAddressBytes());
				Write(request.Append(ByteSegments.Latin1Bytes(user)).Append(new byte[] {0}).ToArray());
				byte[] reply = ProxyRead(8);
				// Of the 8-byte reply, byte 1 is 90 when the request is granted.
				if (reply[1] != 90) throw new EngineException(212, "Firewall error: the SOCKS4 server refused the connection (code " + reply[1] + ").");
			} else {
				// Method 0 (no authentication) is always offered, method 2 (user name and
				// password) only when a user is set.
				Write(user.Length > 0 ? new byte[] {5, 2, 0, 2} : new byte[] {5, 1, 0});
				byte[] method = ProxyRead(2);
				if (method[1] == 2) {
					byte[] name = ByteSegments.Latin1Bytes(user), password = ByteSegments.Latin1Bytes(firewall.GetPassword());
					// Subnegotiation: version 1, then the name and the password, each prefixed by
					// its length.
					Write(new ByteBuffer().Append(new byte[] {1, (byte)name.Length}).Append(name).Append(new byte[] {(byte)password.Length}).Append(password).ToArray());
					if (ProxyRead(2)[1] != 0) throw new EngineException(212, "Firewall error: the SOCKS5 server refused the user name or password.");
				} else if (method[1] != 0) {
					throw new EngineException(212, "Firewall error: the SOCKS5 server accepts none of the offered authentication methods.");
				}
				byte[] target = ByteSegments.Latin1Bytes(remoteHost);
				// Address type 3 sends the host name, so the proxy resolves it.
				Write(new ByteBuffer().Append(new byte[] {5, 1, 0, 3, (byte)target.Length}).Append(target).Append(new byte[] {(byte)(remotePort >> 8), (byte)remotePort}).ToArray());
				byte[] reply = ProxyRead(4);
				if (reply[1] != 0) throw new EngineException(212, "Firewall error: the SOCKS5 server refused the connection (code " + reply[1] + ").");
				// The rest of the reply is the bound address and port: 4+2 bytes for IPv4 (type
				// 1), 16+2 for IPv6 (type 4), else a length byte, then that many bytes plus 2.
				ProxyRead(reply[3] == 1 ? 6 : reply[3] == 4 ? 18 : ProxyRead(1)[0] + 2);
			}
		}

		private void Write(byte[] data) {
			stream.Write(data, 0, data.Length);
		}

		private byte[] ProxyRead(int count) {
			byte[] data = new byte[count];
			// Read may return fewer bytes than asked, so it loops until count bytes are in.
			for (int read = 0; read < count; ) {
				int n = stream.Read(data, read, count - read);
				if (n <= 0) throw new EngineException(212, "Firewall error: the firewall closed the connection.");
				read += n;
			}
			return data;
		}

		private string ProxyLine() {
			ByteBuffer line = new ByteBuffer();
			// One byte at a time, so nothing past the line is taken from the stream; CR is dropped
			// and LF ends the line.
			for (byte[] one = ProxyRead(1); one[0] != 10; one = ProxyRead(1)) {
				if (one[0] != 13) line.AppendByte(one[0]);
			}
			return line.ToLatin1String();
		}

		/// <summary>
		///   Closes the connection.
		/// </summary>
		public void CloseConnection(bool unused) {
			CloseSocket(false, true);
		}

		/// <summary>
		///   Closes the connection at once, firing the disconnection events when asked.
		/// </summary>
		public void CloseSocket(bool graceful, bool fireEvents) {
			if (socket == null) return;
			try {
				// Errors here are ignored so the socket still gets closed.
				if (channel != null) channel.Shutdown();
			} catch (Exception) {
			}
			channel = null;
			try {
				if (graceful) socket.Shutdown(SocketShutdown.Both);
			} catch (SocketException) {
			}
			socket.Close();
			socket = null;
			stream = null;
			receivedLength = 0;
			firewall.SetConnected(false);
			// Runs on every close; the disconnection events only when asked.
			OnConnectionClosed();
			if (fireEvents) {
				OnDisconnected(0, "OK");
				OnConnectionStatus("RemoteHostDisconnected", 0, "Disconnected from " + remoteHost + ".", "");
			}
		}

		/// <summary>
		///   Starts TLS on the open connection and waits for the handshake to end.
		/// </summary>
		public void StartTls() {
			if (stream == null) throw new EngineException(112, "Not connected.");
			SecureChannel secure = new SecureChannel(true, false, 0, "", 0, false, 0, false);
			secure.SetTargetName(remoteHost);
			secure.SetHostName(remoteHost);
			secure.SetValidateCertificate(true);
			if (sslCert != null) secure.SetCertificateProvider(new nsoftware.Sys.Internal.Public.Certificate(sslCert.GetEncoded(), sslCert.GetPrivateKey()));
			secure.SetSslEvents(this);
			channel = secure;
			handshakeDone = false;
			handshakeError = null;
			try {
				secure.StartHandshake(this);
				// Raw TLS bytes are read past receivedLength without counting them and handed to
				// the channel; decrypted data comes back through OnDecryptedData.
				while (!handshakeDone) {
					int count = ReadSocket();
					if (count <= 0) throw new CodedException(276, "The server closed the connection during the TLS handshake.");
					channel.AppendReceivedData(received, receivedLength, count);
				}
			} catch (EngineException e) {
				// An error the channel already reported is kept over the one that ended the read.
				if (handshakeError == null) handshakeError = (e is CodedException) ? (CodedException)e : new CodedException(e);
			}
			if (handshakeError != null) {
				// Dropped before the close, so CloseSocket does not shut down a failed channel.
				channel = null;
				CloseSocket(false, true);
				throw handshakeError;
			}
		}

		public void WriteToNetwork(byte[] buffer, int offset, int length, int dataType, int plainLength) {
			stream.Write(buffer, offset, length);
		}

		/// <summary>
		///   Decrypted data from the TLS channel joins the received bytes.
		/// </summary>
		public int OnDecryptedData(byte[] buffer, int offset, int length) {
			if (received.Length - receivedLength < length) Array.Resize(ref received, receivedLength + length + 65536);
			Array.Copy(buffer, offset, received, receivedLength, length);
			receivedLength += length;
			return length;
		}

		public void OnChannelClosed(bool closed) {
			channel = null;
		}

		/// <summary>
		///   The channel reports each piece of payload it sent; transfers are reported where the data is sent.
		/// </summary>
		public void OnDataSent(byte[] sent) {
		}

		/// <summary>
		///   A TLS error the channel also fires as an Error event: it goes to the trail; the handshake's
		///   outcome decides whether the connection fails.
		/// </summary>
		public void OnChannelError(CodedException error) {
			LogTrail(2, error.GetDescription());
		}

		public void OnHandshakeFinished() {
			handshakeDone = true;
		}

		/// <summary>
		///   The handshake ended: with an error, or with none when it succeeded.
		/// </summary>
		public void OnHandshakeResult(CodedException error) {
			handshakeError = error;
			handshakeDone = true;
		}

		/// <summary>
		///   The channel gave up: the connection is closed when the handshake returns.
		/// </summary>
		public void OnChannelCleanup() {
			handshakeDone = true;
		}

		public void FireSSLStatus(string message) {
			ISecureEventSink sink = eventSink as ISecureEventSink;
			if (sink != null) sink.FireSSLStatus(message);
		}

		/// <summary>
		///   Keeps the server's certificate, accepts it when it is SSLAcceptServerCert, and asks the owner.
		/// </summary>
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			sslServerCert = new CertificateHandle(certEncoded);
			// An exact byte match with SSLAcceptServerCert presets acceptance; the owner's handler
			// still gets the accept array and may change it.
			if (sslAcceptServerCert != null && Org.BouncyCastle.Utilities.Arrays.AreEqual(sslAcceptServerCert.GetEncoded(), sslServerCert.GetEncoded())) accept[0] = true;
			ISecureEventSink sink = eventSink as ISecureEventSink;
			if (sink != null) sink.FireSSLServerAuthentication(certEncoded, certSubject, certIssuer, status, accept);
		}

		/// <summary>
		///   The Kerberos service principal name for GSSAPI ("" for the engine's default).
		/// </summary>
		public string GetServicePrincipal() {
			return "";
		}

		/// <summary>
		///   A SASL token of the platform's security provider (NTLM, Kerberos): not available here.
		/// </summary>
		public string GetSaslToken(string mechanism, string user, string password, string target, string challenge) {
			throw new EngineException(111, mechanism + " authentication is not available on this platform.");
		}

		/// <summary>
		///   Ends an action: the engine no longer belongs to the thread that ran it.
		/// </summary>
		public void EndAction() {
			ownerThread = null;
		}

		public void Interrupt() {
			// Set before the close, so a read that fails because of it reports code 114, not a
			// timeout or a dropped connection.
			interrupted = true;
			if (socket != null) CloseSocket(false, true);
		}

		public void SetWaiting(bool waiting) {
			if (waiting) MarkActivity(0);
		}

		public void Send(string text) {
			Send(codec.Encode(text));
		}

		public void Send(byte[] data) {
			Send(data, 0, data.Length);
		}

		internal void Send(byte[] data, int offset, int count) {
			if (stream == null) throw new EngineException(112, "Not connected.");
			try {
				if (channel != null) channel.WriteEncrypted(data, offset, count, 1);
				else stream.Write(data, offset, count);
				MarkActivity(0);
			} catch (IOException e) {
				// A failed send closes the connection, with the disconnection events.
				CloseSocket(false, true);
				throw new EngineException(e, 113, "Error sending data: " + e.Message);
			}
		}

		/// <summary>
		///   Delivers one received line (or raw chunk, while the line terminator is empty), reading from the
		///   socket first when nothing is buffered; throws on timeout, interruption or a closed connection.
		/// </summary>
		public void ReceiveNext() {
			if (DeliverBuffered()) return;
			if (stream == null) throw new EngineException(interrupted ? 114 : 115, interrupted ? "Interrupted." : "Connection closed.");
			int count = ReadSocket();
			MarkActivity(0);
			// With TLS on, receivedLength grows only as decrypted data arrives; without it, the
			// bytes read count at once.
			if (channel != null) channel.AppendReceivedData(received, receivedLength, count);
			else receivedLength += count;
			// May deliver nothing while the line is incomplete; the caller loops.
			DeliverBuffered();
		}

		/// <summary>
		///   Reads from the socket to the end of the received bytes (without counting them; while TLS is on,
		///   a TLS record's worth at most, which the channel's buffer holds); throws on timeout, interruption
		///   or a closed connection.
		/// </summary>
		private int ReadSocket() {
			// Keeps at least 64 KiB free after the valid bytes.
			if (received.Length - receivedLength < 65536) Array.Resize(ref received, receivedLength + 65536);
			int count;
			try {
				socket.ReceiveTimeout = Math.Max(0, RemainingTime());
				// With TLS on, at most 16384 bytes, one maximum-size TLS record, which always fits
				// the space kept free.
				count = stream.Read(received, receivedLength, (channel != null) ? 16384 : received.Length - receivedLength);
			} catch (IOException e) {
				SocketException cause = e.InnerException as SocketException;
				// A receive timeout surfaces as an IOException around a SocketException;
				// interruption is checked first, since Interrupt closes the socket under the read.
				bool timeout = !interrupted && cause != null && (cause.SocketErrorCode == SocketError.TimedOut || cause.SocketErrorCode == SocketError.WouldBlock);
				CloseSocket(false, true);
				if (interrupted) throw new EngineException(114, "Interrupted.");
				if (timeout) throw new EngineException(201, "Timeout.");
				throw new EngineException(e, 115, "Connection closed: " + e.Message);
			} catch (ObjectDisposedException) {
				throw new EngineException(114, "Interrupted.");
			}
			// Zero bytes means the remote host closed its side.
			if (count <= 0) {
				CloseSocket(false, true);
				throw new EngineException(115, "Connection closed by the remote host.");
			}
			return count;
		}

		private bool DeliverBuffered() {
			if (receivedLength == 0) return false;
			if (lineEnd.Length == 0) {
				// With an empty line terminator, everything buffered goes raw to receiveBuffer,
				// but at most ServerCapabilities.remaining bytes while
				// ServerCapabilities.InLiteral() holds.
				int take = ServerCapabilities.InLiteral() ? Math.Min(receivedLength, ServerCapabilities.remaining) : receivedLength;
				receiveBuffer.Append(ReadBytes(received, 0, take));
				Consume(take);
				return true;
			}
			int end = IndexOf(lineEnd);
			if (end < 0) {
				// With limit 2048, a 5000-byte line arrives as two 2048-byte pieces, then the last
				// 904 bytes with lineEnd true.
				if (receivedLength < lineLimit) return false;
				byte[] piece = ByteSegments.SubArray(received, 0, lineLimit);
				Consume(lineLimit);
				OnDataReceived(piece, false);
				return true;
			}
			byte[] line = ByteSegments.SubArray(received, 0, end);
			Consume(end + lineEnd.Length);
			OnDataReceived(line, true);
			return true;
		}

		private int IndexOf(byte[] pattern) {
			for (int i = 0; i + pattern.Length <= receivedLength; i++) {
				int j = 0;
				while (j < pattern.Length && received[i + j] == pattern[j]) j++;
				if (j == pattern.Length) return i;
			}
			return -1;
		}

		private void Consume(int count) {
			Array.Copy(received, count, received, 0, receivedLength - count);
			receivedLength -= count;
		}
	}
}
