using System;

namespace App.Exceptions {
    abstract class AuthCredentialBuilder {
		protected internal int Variant = -1;
		
		public void SetVariant(int variant) {
			this.Variant = variant;
		}

		public abstract string BuildCredential(string user, string password, string authorization);
	}

	sealed class PlainAuth  : AuthCredentialBuilder {
		public override string BuildCredential(string user, string password, string authorization) {
			string credential = authorization + '\x0000' + user + '\x0000' +  password;
			if (this.Variant != -1)
			{
				credential = ByteSegments.x(Variant, credential);
			}
			return credential;
		}
	}

	sealed class BearerAuth : AuthCredentialBuilder {
		public override string BuildCredential(string user, string password, string token) {
			if (!token.StartsWith("Bearer ")) token = "Bearer " + token;
			String credential = "user=" + user + '\x0001' +
				"auth=" + token + '\x0001' + '\x0001';
			if (this.Variant != -1)
			{
				credential = ByteSegments.Js(ByteSegments.a(ByteSegments.JP(credential), 0, credential.Length, false));
			}
			return credential;
		}
	}

	sealed class DigestAuth : AuthCredentialBuilder {
        int step = 1;
        string method = "AUTHENTICATE";
        string uri = "";
        string realm = "";
        string nonce = "";
        string opaque = "";
        string algorithm = "MD5";
        string qop = "";
        string cnonce = "";
        string charset = "utf-8";
        int nonceCount = 1;
        string emptyHash = "00000000000000000000000000000000";
        string responseAuth = "";
		
		static byte[] colon = new byte[] {(byte)':'};
		static ByteEncoder encoder = null;
		static DigestAuth() {
			encoder = new ByteEncoder(null, new object());
		}
		static string DecodeString(int encoding, string data, string textCharset) {
			byte[] bytes = ByteSegments.Mn(data, textCharset);
			return DecodeToString(encoding, bytes, textCharset);
		}

		private static string DecodeToString(int encoding, byte[] data, string textCharset) {
			data = Decode(encoding, data);
			return ByteSegments.MM(data, textCharset);
		}
		
		private static byte[] Decode(int encoding, byte[] data) {
			lock (encoder) {
				encoder.N(encoding);
				encoder.v(data);
				encoder.H();
				return encoder.b();
			}
		}
		
		private static string EncodeToString(int encoding, byte[] data, string textCharset) {
			data = Encode(encoding, data);
			return ByteSegments.MM(data, textCharset);
		}
		
		private static byte[] Encode(int encoding, byte[] data) {
			lock (encoder) {
				encoder.N(encoding);
				encoder.A(data);
				encoder.g();
				return encoder.E();
			}
		}
		
		private static byte[] ToHex(byte[] data) {
			return Encode(8, data);
		}
		
		private static byte[] Hash(int hashAlgorithm, byte[] data) { //Hash
			return Encode(hashAlgorithm, data);
		}

		public void SetNonce(string value) {
			this.cnonce = value;
			this.nonceCount = 1;
		}

		public void SetUri(string value) {
			this.uri = value;
		}

		public void ParseChallenge(string challenge) {
			if (challenge.Length == 0) return;
			if (this.Variant != -1)
			{
				challenge = DecodeString(Variant, challenge, charset);
			}
			ObjectList parameters = ContentParameter.SplitParameters(challenge, ',');
			if (step == 1) {
				string offered = ContentParameter.FindValue(parameters, "charset");
				if (offered.Length > 0) this.charset = offered;
				qop = ContentParameter.FindValue(parameters, "qop");
				algorithm = ContentParameter.FindValue(parameters, "algorithm");
				if (algorithm.Length == 0) {
					algorithm = "MD5";
				}
				this.realm = ContentParameter.FindValue(parameters, "realm");
				this.nonce = ContentParameter.FindValue(parameters, "nonce");
				opaque = ContentParameter.FindValue(parameters, "opaque");
				if (qop.Length > 0) {
					string[] options = ByteSegments.k(qop, ",", true);
					qop = "";
					for (int i = 0; i < options.Length; i++) {
						if (options[i].Equals("auth") || options[i].Equals("auth-int")) {
							qop = options[i];
							break;
						}
					}
				}
				if (qop.Length > 0 && !cnonce.StartsWith("*")) {
					ByteBuffer buffer = new ByteBuffer();
					buffer.O(charset);
					buffer.s(qop);
					buffer.s(algorithm);
					buffer.s(realm);
					buffer.s(nonce);
					buffer.s(opaque);
					buffer.H(ArrayCopier.W());
					SetNonce(EncodeToString(1, Hash(6, buffer.m()), charset));
				}
			} else if (step == 2) {
				this.responseAuth = ContentParameter.FindValue(parameters, "rspauth");
			}
			step++;
		}

		public override string BuildCredential(string user, string password, string authorization) {
			String clientNonce = this.cnonce;
			if (clientNonce.StartsWith("*")) {
				clientNonce = ByteSegments.O(clientNonce, 1);
			}
			byte[] count = Encode(8, ByteSegments.MQ((nonceCount++), 4));
			int hashAlgorithm = -1;
			if (algorithm.ToUpper().StartsWith("MD5")) {
				hashAlgorithm = 6;
			}
			ByteBuffer buffer = new ByteBuffer();
			buffer.O(charset);
			buffer.s(user);
			buffer.H(colon);
			buffer.s(realm);
			buffer.H(colon);
			buffer.s(password);
			if (ByteSegments.Z(algorithm, "md5-sess")) {
				buffer.T(Hash(hashAlgorithm, buffer.m()));
				buffer.H(colon);
				buffer.s(this.nonce);
				buffer.H(colon);
				buffer.s(clientNonce);
				if (authorization != null && authorization.Length > 0) {
					buffer.H(colon);
					buffer.s(authorization);
				}
			}
			byte[] userData = buffer.m();

			buffer.E(method);
			buffer.H(colon);
			buffer.s(uri);
			if (ByteSegments.Z(qop, "auth-int") || ByteSegments.Z(qop, "auth-conf")) {
				buffer.H(colon);
				buffer.s(emptyHash);
			}
			byte[] methodData = buffer.m();

			buffer.T(ToHex(Hash(hashAlgorithm, userData)));
			buffer.H(colon);
			buffer.s(nonce);
			buffer.H(colon);
			buffer.H(count);
			buffer.H(colon);
			buffer.s(clientNonce);
			buffer.H(colon);
			buffer.s(qop);
			buffer.H(colon);
			buffer.H(ToHex(Hash(hashAlgorithm, methodData)));
			
			byte[] response = ToHex(Hash(hashAlgorithm, buffer.m())); //final response

			buffer.E(("username=\"" + user + "\""));
			buffer.s((",realm=\"" + this.realm + "\""));
			buffer.s((",nonce=\"" + this.nonce + "\""));
			buffer.s((",cnonce=\"" + clientNonce + "\""));
			buffer.s(",nc=").H(count);
			if (this.qop.Length > 0) {
				buffer.s((",qop=" + this.qop));
			}
			if (this.uri.Length > 0) {
				buffer.s((",digest-uri=\"" + this.uri + "\""));
			}
			buffer.s(",response=").H(response);
			buffer.s((",charset=" + this.charset));
			if (this.Variant != -1)
			{
				buffer.T(Encode(Variant, buffer.m()));
			}
			string result = buffer.Q();
			return result;
		}




	}

	sealed class HashComputer {
		public HashComputer(string algorithmName) {
			Algorithm = new HashFactory().w(algorithmName);
			Initialize();
		}
		
		internal System.Security.Cryptography.HashAlgorithm Algorithm = null;


        public static byte[] ComputeHash2(string algorithmName, byte[] data) {
			if (algorithmName == null || algorithmName.Length <= 0) return null;
			algorithmName = algorithmName.ToUpper();
			if (ClientContext.G && algorithmName.StartsWith("MD"))
			{
				throw new System.Security.Cryptography.CryptographicException("Hash algorithm \"" + algorithmName + "\" is not supported in FIPS compliance mode.");
			}
            System.Security.Cryptography.HashAlgorithm hash = new HashFactory().w(algorithmName);
            return hash.ComputeHash(data);
        }

		public void Initialize() {
			try {
				Algorithm.Initialize();
			}
			catch(System.Security.Cryptography.CryptographicException cryptoExc) {
				throw new EngineException(cryptoExc);
			}
		}

		public void Update(byte[] data) {
			try {
				Algorithm.TransformBlock(data, 0, data.Length, data, 0);
			}
			catch(System.Security.Cryptography.CryptographicException cryptoExc) {
				throw new EngineException(cryptoExc);
			}
		}

		public void TransformBlock(byte[] data, int offset, int count) {
			try {
				Algorithm.TransformBlock(data, offset, count, data, 0);
			}
			catch(System.Security.Cryptography.CryptographicException cryptoExc) {
				throw new EngineException(cryptoExc);
			}
		}

		public byte[] GetHash() {
			try {
				byte[] empty = new byte[0];

				Algorithm.TransformFinalBlock(empty, 0, 0);

				return Algorithm.Hash;
			}
			catch(System.Security.Cryptography.CryptographicException cryptoExc) {
				throw new EngineException(cryptoExc);
			}
		}
	}

}
