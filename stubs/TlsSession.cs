// Stand-in for the Windows SChannel security context behind the SSPI calls of SecureChannel: a TLS 1.2
// client session of BouncyCastle's TLS library, fed and drained record by record.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tls;
using Org.BouncyCastle.Tls.Crypto;
using Org.BouncyCastle.Tls.Crypto.Impl.BC;

namespace nsoftware.Sys.Internal.Public {
	internal sealed class TlsSession {
		internal TlsClientProtocol Protocol = new TlsClientProtocol();
		internal Client Peer;
		internal bool Finishing = false;

		internal TlsSession(string target, CertContext clientCertificate) {
			Peer = new Client(new BcTlsCrypto(new SecureRandom()), target, clientCertificate);
			Protocol.Connect(Peer);
		}

		internal byte[] Output() {
			byte[] output = new byte[Protocol.GetAvailableOutputBytes()];
			Protocol.ReadOutput(output, 0, output.Length);
			return output;
		}

		internal byte[] Input() {
			byte[] input = new byte[Protocol.GetAvailableInputBytes()];
			Protocol.ReadInput(input, 0, input.Length);
			return input;
		}

		/// <summary>
		///   The length of the whole TLS record at offset, or -1 when it has not all arrived.
		/// </summary>
		internal static int RecordLength(byte[] data, int offset, int end) {
			if (end - offset < 5) return -1;
			int length = 5 + ((data[offset + 3] << 8) | data[offset + 4]);
			return (end - offset < length) ? -1 : length;
		}

		internal sealed class Client : DefaultTlsClient {
			private string target;
			private CertContext clientCertificate;
			internal CertContext ServerCertificate;

			internal Client(TlsCrypto crypto, string target, CertContext clientCertificate) : base(crypto) {
				this.target = target;
				this.clientCertificate = clientCertificate;
			}

			/// <summary>
			/// Offers only TLS 1.2, whereas SChannel negotiates among whichever protocol versions
			/// the system has enabled.
			/// </summary>
			protected override ProtocolVersion[] GetSupportedVersions() {
				return ProtocolVersion.TLSv12.Only();
			}

			protected override IList<ServerName> GetSniServerNames() {
				IPAddress address;
				if (string.IsNullOrEmpty(target) || IPAddress.TryParse(target, out address)) return null;
				return new List<ServerName> {new ServerName(NameType.host_name, Encoding.ASCII.GetBytes(target))};
			}

			internal int CipherSuite {
				get { return m_context.SecurityParameters.CipherSuite; }
			}

			public override TlsAuthentication GetAuthentication() {
				return new Authentication(this);
			}

			internal TlsCredentials Credentials(CertificateRequest request) {
				if (clientCertificate == null || clientCertificate.Key == null) return null;
				// The client certificate always signs with RSA and SHA-256 here, whatever the
				// server's CertificateRequest lists, whereas SChannel picks from the algorithms
				// the server allows.
				SignatureAndHashAlgorithm algorithm = new SignatureAndHashAlgorithm(HashAlgorithm.sha256, SignatureAlgorithm.rsa);
				Org.BouncyCastle.Tls.Certificate chain = new Org.BouncyCastle.Tls.Certificate(new TlsCertificate[] {Crypto.CreateCertificate(clientCertificate.Der)});
				return new BcDefaultTlsCredentialedSigner(new TlsCryptoParameters(m_context), (BcTlsCrypto)Crypto, clientCertificate.Key, chain, algorithm);
			}
		}

		private sealed class Authentication : TlsAuthentication {
			private Client client;

			internal Authentication(Client client) {
				this.client = client;
			}

			public void NotifyServerCertificate(TlsServerCertificate serverCertificate) {
				TlsCertificate[] list = serverCertificate.Certificate.GetCertificateList();
				CertContext previous = null;
				for (int i = list.Length - 1; i >= 0; i--) previous = new CertContext(list[i].GetEncoded(), null, previous);
				client.ServerCertificate = previous;
			}

			public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest) {
				return client.Credentials(certificateRequest);
			}
		}
	}
}
