using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace App.Exceptions {
	/// <summary>
	///   The TCP client under every protocol engine: connection, remote and local host, line and raw
	///   reading, sending, the SSL start mode and the firewall setting.
	/// </summary>
	internal abstract class ISslSettings : ITimeoutSettings {
		private Socket socket;
		private Stream stream;
		private string remoteHost = "";
		private int remotePort = 0;
		private string localHost = "";
		private FirewallSettings firewall = new FirewallSettings();
		private CertificateHandle sslCert;
		private CertificateHandle sslAcceptServerCert;
		protected internal CertificateHandle sslServerCert;
		private byte[] lineEnd = ClientContext.hy;
		private int lineLimit = 2048;
		private int bufferSize = 0;
		private byte[] received = new byte[0];
		private int receivedLength = 0;
		private bool interrupted = false;
		protected internal object eventSink;
		protected internal int oj = 0;
		protected internal bool sslEnabled = false;
		protected internal bool ld = false;
		protected internal int mw = 3;
		protected internal ReceiveBuffer ob = new ReceiveBuffer();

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
		public virtual void ha() {
		}

		protected internal virtual string ReadBytes(byte[] buffer, int index, int count) {
			return ByteSegments.Js(ByteSegments.Q(buffer, index, count));
		}

		protected internal virtual int GetAvailableBytes() {
			return receivedLength;
		}

		internal virtual void ResetMode() {
			mw = 3;
		}

		public bool Ly() {
			return socket != null;
		}

		public void SetConnected(bool value) {
			if (value && !Ly()) F();
			else if (!value && Ly()) ba(false);
		}

		public string Lw() {
			return remoteHost;
		}

		public void bc(string value) {
			if (Ly()) throw new EngineException(107, "Cannot change the remote host while connected.");
			remoteHost = (value == null) ? "" : value;
		}

		public int LC() {
			return remotePort;
		}

		public void bG(int value) {
			if (value < 0 || value > 65535) throw new EngineException(102, "Invalid port number: " + value + ".");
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
			if (Ly()) throw new EngineException(211, "Cannot change Firewall while connected.");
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
			return mw;
		}

		public void SetSslStartMode(int value) {
			mw = value;
		}

		public void bv(byte[] value) {
			lineEnd = value;
		}

		public byte[] Lx() {
			return lineEnd;
		}

		public void by(int value) {
			lineLimit = value;
		}

		public void bX(int value) {
			bufferSize = value;
		}

		public int Ls() {
			return bufferSize;
		}

		/// <summary>
		///   Opens the TCP connection to the remote host and port.
		/// </summary>
		public void F() {
			if (remoteHost.Length == 0) throw new EngineException(108, "No remote host specified.");
			if (firewall.GetProxyType() != 0) throw new EngineException(109, "Connecting through a firewall is not supported yet.");
			interrupted = false;
			receivedLength = 0;
			s(0);
			OnConnectionStatus("RemoteHostResolved", 0, "Resolving " + remoteHost + ".", "");
			Socket connecting = null;
			try {
				IPAddress[] addresses = Dns.GetHostAddresses(remoteHost);
				IPAddress address = Array.Find(addresses, ip => ip.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
				connecting = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				if (localHost.Length > 0) connecting.Bind(new IPEndPoint(IPAddress.Parse(localHost), 0));
				IAsyncResult result = connecting.BeginConnect(address, remotePort, null, null);
				int wait = RemainingTime();
				if (!result.AsyncWaitHandle.WaitOne(wait)) throw new EngineException(201, "Timeout.");
				connecting.EndConnect(result);
			} catch (Exception e) {
				if (connecting != null) connecting.Close();
				EngineException error = (e is EngineException) ? (EngineException)e : new EngineException(e, 110, "Cannot connect to " + remoteHost + ":" + remotePort + ": " + e.Message);
				OnConnected(error.GetCode(), error.GetDescription());
				throw error;
			}
			socket = connecting;
			stream = new NetworkStream(socket, false);
			OnConnectionStatus("RemoteHostConnected", 0, "Connected to " + remoteHost + ":" + remotePort + ".", "");
			OnConnected(0, "OK");
		}

		/// <summary>
		///   Closes the connection.
		/// </summary>
		public void ba(bool unused) {
			b(false, true);
		}

		/// <summary>
		///   Closes the connection at once, firing the disconnection events when asked.
		/// </summary>
		public void b(bool graceful, bool fireEvents) {
			if (socket == null) return;
			try {
				if (graceful) socket.Shutdown(SocketShutdown.Both);
			} catch (SocketException) {
			}
			socket.Close();
			socket = null;
			stream = null;
			receivedLength = 0;
			ha();
			if (fireEvents) {
				OnDisconnected(0, "OK");
				OnConnectionStatus("RemoteHostDisconnected", 0, "Disconnected from " + remoteHost + ".", "");
			}
		}

		/// <summary>
		///   Starts TLS on the open connection.
		/// </summary>
		public void N() {
			throw new EngineException(280, "TLS is not supported yet.");
		}

		/// <summary>
		///   The Kerberos service principal name for GSSAPI ("" for the engine's default).
		/// </summary>
		public string g() {
			return "";
		}

		/// <summary>
		///   A SASL token of the platform's security provider (NTLM, Kerberos): not available here.
		/// </summary>
		public string M(string mechanism, string user, string password, string target, string challenge) {
			throw new EngineException(111, mechanism + " authentication is not available on this platform.");
		}

		/// <summary>
		///   Ends an action: the engine no longer belongs to the thread that ran it.
		/// </summary>
		public void C() {
			D = null;
		}

		public void Interrupt() {
			interrupted = true;
			if (socket != null) b(false, true);
		}

		public void bW(bool waiting) {
			if (waiting) s(0);
		}

		public void H(string text) {
			m(a.m(text));
		}

		public void m(byte[] data) {
			Send(data, 0, data.Length);
		}

		internal void Send(byte[] data, int offset, int count) {
			if (stream == null) throw new EngineException(112, "Not connected.");
			try {
				stream.Write(data, offset, count);
				s(0);
			} catch (IOException e) {
				b(false, true);
				throw new EngineException(e, 113, "Error sending data: " + e.Message);
			}
		}

		/// <summary>
		///   Delivers one received line (or raw chunk, while the line terminator is empty), reading from the
		///   socket first when nothing is buffered; throws on timeout, interruption or a closed connection.
		/// </summary>
		public void Up() {
			if (DeliverBuffered()) return;
			if (stream == null) throw new EngineException(interrupted ? 114 : 115, interrupted ? "Interrupted." : "Connection closed.");
			if (received.Length - receivedLength < 65536) Array.Resize(ref received, receivedLength + 65536);
			int count;
			try {
				socket.ReceiveTimeout = Math.Max(0, RemainingTime());
				count = stream.Read(received, receivedLength, received.Length - receivedLength);
			} catch (IOException e) {
				SocketException cause = e.InnerException as SocketException;
				bool timeout = !interrupted && cause != null && (cause.SocketErrorCode == SocketError.TimedOut || cause.SocketErrorCode == SocketError.WouldBlock);
				b(false, true);
				if (interrupted) throw new EngineException(114, "Interrupted.");
				if (timeout) throw new EngineException(201, "Timeout.");
				throw new EngineException(e, 115, "Connection closed: " + e.Message);
			} catch (ObjectDisposedException) {
				throw new EngineException(114, "Interrupted.");
			}
			if (count <= 0) {
				b(false, true);
				throw new EngineException(115, "Connection closed by the remote host.");
			}
			s(0);
			receivedLength += count;
			DeliverBuffered();
		}

		private bool DeliverBuffered() {
			if (receivedLength == 0) return false;
			if (lineEnd.Length == 0) {
				int take = ServerCapabilities.ww() ? Math.Min(receivedLength, ServerCapabilities.remaining) : receivedLength;
				ob.Append(ReadBytes(received, 0, take));
				Consume(take);
				return true;
			}
			int end = IndexOf(lineEnd);
			if (end < 0) {
				if (receivedLength < lineLimit) return false;
				byte[] piece = ByteSegments.Q(received, 0, lineLimit);
				Consume(lineLimit);
				OnDataReceived(piece, false);
				return true;
			}
			byte[] line = ByteSegments.Q(received, 0, end);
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
