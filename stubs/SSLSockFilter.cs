// Stand-in for the SSPI (SChannel) functions SecureChannel calls: the handshake, record encryption and
// decryption, shutdown and the queries run on a BouncyCastle TLS client session (TlsSession), one TLS
// record at a time as SChannel does; the chain policy check is done here on the certificates.
using System;
using Org.BouncyCastle.Tls;

namespace nsoftware.Sys.Internal.Public {
	internal static class SSLSockFilter {
		private const int SEC_E_OK = 0;
		private const int SEC_I_CONTINUE_NEEDED = 0x00090312;
		private const int SEC_I_CONTEXT_EXPIRED = 0x00090317;
		private const int SEC_E_INCOMPLETE_MESSAGE = unchecked((int)0x80090318);
		private const int SEC_E_INTERNAL_ERROR = unchecked((int)0x80090304);
		private const int SEC_E_INVALID_HANDLE = unchecked((int)0x80090301);
		private const uint SECBUFFER_DATA = 1;
		private const uint SECBUFFER_TOKEN = 2;
		private const uint SECBUFFER_EXTRA = 5;

		private static SecBuffer Token(byte[] data) {
			return new SecBuffer {cbBuffer = data.Length, BufferType = SECBUFFER_TOKEN, Data = data};
		}

		/// <summary>
		///   Starts the handshake (the ClientHello token), or after ApplyControlToken makes the close_notify token.
		/// </summary>
		public static int InitalizeSecurityContext(SecHandle credentials, string target, uint request, ref uint flags, ref ulong expiry, ref SecHandle context, ref SecBuffer output) {
			try {
				if (context != null && context.Session != null && context.Session.Finishing) {
					context.Session.Protocol.Close();
					output = Token(context.Session.Output());
					return SEC_E_OK;
				}
				context = new SecHandle();
				context.Session = new TlsSession(target, credentials.ClientCertificate);
				output = Token(context.Session.Output());
				return SEC_I_CONTINUE_NEEDED;
			} catch (Exception) {
				return SEC_E_INTERNAL_ERROR;
			}
		}

		/// <summary>
		///   Takes the handshake records received (up to the end of the handshake; records after it are left
		///   as extra bytes) and gives the token to answer with.
		/// </summary>
		public static int GetSecurityContext(byte[] frame, SecBuffer[] buffers, uint request, SecHandle credentials, bool isServer, int frameLength, int frameBase, ref SecBuffer output, ref SecHandle context, ref uint flags, ref ulong expiry) {
			TlsSession session = context.Session;
			int offset = frameBase;
			try {
				while (session.Protocol.IsHandshaking) {
					int length = TlsSession.RecordLength(frame, offset, frameLength);
					if (length < 0) break;
					session.Protocol.OfferInput(frame, offset, length);
					offset += length;
				}
			} catch (TlsFatalAlert e) {
				NSSystem.LastError = SEC_E_INTERNAL_ERROR;
				output = Token(session.Output());
				return Failure(e.AlertDescription);
			} catch (Exception) {
				return SEC_E_INTERNAL_ERROR;
			}
			output = Token(session.Output());
			if (session.Protocol.IsHandshaking && offset == frameBase) return SEC_E_INCOMPLETE_MESSAGE;
			buffers[1] = new SecBuffer {cbBuffer = frameLength - offset, BufferType = SECBUFFER_EXTRA, Offset = offset};
			if (session.Protocol.IsHandshaking) return SEC_I_CONTINUE_NEEDED;
			return session.Protocol.IsConnected ? SEC_E_OK : SEC_E_INTERNAL_ERROR;
		}

		private static int Failure(short alert) {
			return (alert == AlertDescription.bad_certificate || alert == AlertDescription.certificate_unknown) ? unchecked((int)0x80090327) : unchecked((int)0x80090326);
		}

		/// <summary>
		///   Moves the extra bytes left after the handshake to frame (the start of unread data).
		/// </summary>
		public static void SaveExtra(byte[] data, SecBuffer[] buffers, ref int frame) {
			if (buffers[1].BufferType != SECBUFFER_EXTRA || buffers[1].cbBuffer == 0) return;
			Array.Copy(data, buffers[1].Offset, data, frame, buffers[1].cbBuffer);
			frame += buffers[1].cbBuffer;
		}

		/// <summary>
		///   Decrypts the record at frameBase: its data and the bytes after it go in buffers 1 and 3.
		/// </summary>
		public static int DecryptData(SecBuffer[] buffers, SecHandle context, byte[] data, int frameBase, int frame) {
			int length = TlsSession.RecordLength(data, frameBase, frame);
			if (length < 0) return SEC_E_INCOMPLETE_MESSAGE;
			TlsSession session = context.Session;
			try {
				session.Protocol.OfferInput(data, frameBase, length);
			} catch (Exception) {
				return SEC_E_INTERNAL_ERROR;
			}
			buffers[1] = new SecBuffer {BufferType = SECBUFFER_DATA, Data = session.Input()};
			buffers[1].cbBuffer = buffers[1].Data.Length;
			buffers[3] = new SecBuffer {BufferType = SECBUFFER_EXTRA, Offset = frameBase + length, cbBuffer = frame - frameBase - length};
			return session.Protocol.IsClosed ? SEC_I_CONTEXT_EXPIRED : SEC_E_OK;
		}

		/// <summary>
		///   Puts the decrypted data at frameBase and the undecrypted bytes after it.
		/// </summary>
		public static void LocateData(byte[] data, SecBuffer[] buffers, ref int frameBase, ref int frame) {
			byte[] rest = new byte[buffers[3].cbBuffer];
			Array.Copy(data, buffers[3].Offset, rest, 0, rest.Length);
			byte[] plain = buffers[1].Data ?? new byte[0];
			Array.Copy(plain, 0, data, frameBase, plain.Length);
			frameBase += plain.Length;
			Array.Copy(rest, 0, data, frameBase, rest.Length);
			frame = frameBase + rest.Length;
		}

		/// <summary>
		///   Encrypts length bytes at header into one record written from the start of the buffer; returns its size.
		/// </summary>
		public static int Encrypt(byte[] buffer, int header, int trailer, int length, SecHandle context) {
			try {
				context.Session.Protocol.WriteApplicationData(buffer, header, length);
			} catch (Exception e) {
				throw new NSSystemException(SEC_E_INTERNAL_ERROR, "Encryption failed: " + e.Message);
			}
			byte[] record = context.Session.Output();
			Array.Copy(record, 0, buffer, 0, record.Length);
			return record.Length;
		}

		public static int QueryContextAttributes(SecHandle context, ref IntPtr certificate) {
			CertContext server = (context == null || context.Session == null) ? null : context.Session.Peer.ServerCertificate;
			if (server == null) return SEC_E_INVALID_HANDLE;
			certificate = server.Handle();
			return 0;
		}

		public static int QueryContextAttributes(SecHandle context, ref SecPkgContext_StreamSizes sizes) {
			sizes.cbHeader = 5;
			sizes.cbMaximumMessage = 16384;
			sizes.cbTrailer = 2048;
			return 0;
		}

		/// <summary>
		///   The negotiated protocol (TLS 1.2) and, by the cipher suite's name, its cipher, hash and key exchange.
		/// </summary>
		public static int QueryContextAttributes(SecHandle context, ref SecPkgContext_ConnectionInfo info) {
			int suite = context.Session.Peer.CipherSuite;
			string name = "";
			foreach (System.Reflection.FieldInfo field in typeof(CipherSuite).GetFields()) {
				if (field.IsLiteral && Convert.ToInt32(field.GetValue(null)) == suite) name = field.Name;
			}
			info.dwProtocol = 0x00000800;
			info.aiCipher = name.Contains("AES") ? 0x6611 : name.Contains("3DES") ? 0x6603 : 0;
			info.dwCipherStrength = name.Contains("_256_") ? 256 : name.Contains("_128_") ? 128 : 0;
			info.aiHash = name.EndsWith("SHA384") ? 0x800d : name.EndsWith("SHA256") ? 0x800c : name.EndsWith("SHA") ? 0x8004 : 0;
			info.dwHashStrength = name.EndsWith("SHA384") ? 384 : name.EndsWith("SHA256") ? 256 : name.EndsWith("SHA") ? 160 : 0;
			info.aiExch = name.StartsWith("TLS_ECDHE_") ? 0xae06 : name.StartsWith("TLS_DHE_") ? 0xaa02 : 0xa400;
			info.dwExchStrength = 0;
			return 0;
		}

		/// <summary>
		///   Checks the chain: validity dates, signatures, a trusted root, and for a server (usage 2) its name.
		/// </summary>
		public static bool VerifyCertificateChainPolicy(string serverName, IntPtr chainContext, uint usage, int mode, ref CERT_CHAIN_POLICY_STATUS status) {
			CertContext[] chain = CertMgrLib.Chain(chainContext);
			status.dwError = 0;
			for (int i = 0; i < chain.Length; i++) {
				if (!chain[i].Parsed.IsValidNow) {
					status.dwError = 0x800B0101;
					return true;
				}
				CertContext issuer = (i + 1 < chain.Length) ? chain[i + 1] : chain[i];
				try {
					chain[i].Parsed.Verify(issuer.Parsed.GetPublicKey());
				} catch (Exception) {
					status.dwError = (i + 1 < chain.Length) ? 0x80096004 : 0x800B0109;
					return true;
				}
			}
			byte[] root = chain[chain.Length - 1].Der;
			if (!CertMgrLib.Roots().Exists(r => Org.BouncyCastle.Utilities.Arrays.AreEqual(r.Der, root))) {
				status.dwError = 0x800B0109;
				return true;
			}
			if (usage == 2 && !string.IsNullOrEmpty(serverName) && !NameMatches(chain[0].Parsed, serverName)) status.dwError = 0x800B010F;
			return true;
		}

		private static bool NameMatches(Org.BouncyCastle.X509.X509Certificate certificate, string name) {
			foreach (string cn in certificate.SubjectDN.GetValueList(Org.BouncyCastle.Asn1.X509.X509Name.CN)) {
				if (string.Equals(cn, name, StringComparison.OrdinalIgnoreCase)) return true;
			}
			var alternatives = certificate.GetSubjectAlternativeNames();
			if (alternatives != null) {
				foreach (var entry in alternatives) {
					if (entry.Count > 1 && string.Equals(Convert.ToString(entry[1]), name, StringComparison.OrdinalIgnoreCase)) return true;
				}
			}
			return false;
		}

		/// <summary>
		///   Marks the session for shutdown: the next InitalizeSecurityContext makes the close_notify token.
		/// </summary>
		public static int ApplyControlToken(ref SecBuffer buffer, ref SecHandle context) {
			if (context == null || context.Session == null) return SEC_E_INVALID_HANDLE;
			context.Session.Finishing = true;
			return 0;
		}

		/// <summary>
		///   Alerts other than close_notify are not sent from here: the token is empty.
		/// </summary>
		public static int BuildAlertMessage(ref SecBuffer buffer, SecHandle credentials, SecHandle context, uint request, bool isServer, bool fatal, uint alert) {
			buffer = Token(new byte[0]);
			return 0;
		}

		public static IntPtr GetPVBuffer(SecBuffer buffer) {
			return (buffer.Data != null && buffer.Data.Length > 0) ? new IntPtr(1) : IntPtr.Zero;
		}

		public static byte[] GetBuffer(SecBuffer buffer) {
			return buffer.Data;
		}

		public static void FreeContextBuffer(SecBuffer buffer) {
		}
	}
}
