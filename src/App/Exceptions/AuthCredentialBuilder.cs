/*
 * Builds client credential strings for plain, bearer and digest authentication behind one
 * BuildCredential call, and wraps a .NET hash algorithm. A Variant other than -1 makes a builder
 * encode its finished credential, and it also makes the digest builder decode incoming challenges.
 * The digest builder keeps state between calls: ParseChallenge must see the server challenge
 * before BuildCredential runs, and a second ParseChallenge call reads the server's rspauth reply.
 * All of the digest builder's encoding and hashing goes through one static ByteEncoder held under
 * a lock.
 */
using System;

namespace App.Exceptions {
    abstract class AuthCredentialBuilder {
		/// <summary>
		/// -1 means the credential is returned as built; any other value is a format code passed to
		/// the encoding helpers.
		/// </summary>
		protected internal int Variant = -1;
		
		public void SetVariant(int variant) {
			this.Variant = variant;
		}

		public abstract string BuildCredential(string user, string password, string authorization);
	}

	sealed class PlainAuth  : AuthCredentialBuilder {
		public override string BuildCredential(string user, string password, string authorization) {
			// Fields are joined by NUL characters with the authorization identity first, so an
			// empty identity still leaves the leading NUL.
			string credential = authorization + '\x0000' + user + '\x0000' +  password;
			if (this.Variant != -1)
			{
				credential = ByteSegments.EncodeText(Variant, credential);
			}
			return credential;
		}
	}

	sealed class BearerAuth : AuthCredentialBuilder {
		public override string BuildCredential(string user, string password, string token) {
			// The third argument is a token, and the Bearer prefix is added only when it is
			// missing, so it is never doubled.
			if (!token.StartsWith("Bearer ")) token = "Bearer " + token;
			String credential = "user=" + user + '\x0001' +
				"auth=" + token + '\x0001' + '\x0001';
			if (this.Variant != -1)
			{
				// Here any Variant other than -1 only switches on the ToBase64 step over the
				// Latin-1 bytes; the value itself is not used.
				credential = ByteSegments.Latin1String(ByteSegments.ToBase64(ByteSegments.Latin1Bytes(credential), 0, credential.Length, false));
			}
			return credential;
		}
	}

	sealed class DigestAuth : AuthCredentialBuilder {
        /// <summary>
        /// Counts ParseChallenge calls: 1 reads the initial challenge, 2 reads the server's
        /// rspauth, and later calls only split the parameters.
        /// </summary>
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
		/// <summary>
		/// One encoder is shared by every instance, so Encode and Decode lock it: its format and
		/// input are set in separate calls that must not interleave between threads.
		/// </summary>
		static ByteEncoder encoder = null;
		static DigestAuth() {
			encoder = new ByteEncoder(null, new object());
		}
		static string DecodeString(int encoding, string data, string textCharset) {
			byte[] bytes = ByteSegments.Encode(data, textCharset);
			return DecodeToString(encoding, bytes, textCharset);
		}

		private static string DecodeToString(int encoding, byte[] data, string textCharset) {
			data = Decode(encoding, data);
			return ByteSegments.Decode(data, textCharset);
		}
		
		private static byte[] Decode(int encoding, byte[] data) {
			lock (encoder) {
				encoder.SetFormat(encoding);
				encoder.SetEncoded(data);
				encoder.Decode();
				return encoder.GetDecoded();
			}
		}
		
		private static string EncodeToString(int encoding, byte[] data, string textCharset) {
			data = Encode(encoding, data);
			return ByteSegments.Decode(data, textCharset);
		}
		
		private static byte[] Encode(int encoding, byte[] data) {
			lock (encoder) {
				encoder.SetFormat(encoding);
				encoder.SetDecoded(data);
				encoder.Encode();
				return encoder.GetEncoded();
			}
		}
		
		private static byte[] ToHex(byte[] data) {
			return Encode(8, data);
		}
		
		private static byte[] Hash(int hashAlgorithm, byte[] data) { //Hash
			return Encode(hashAlgorithm, data);
		}

		/// <summary>
		/// A value starting with * marks a client nonce supplied by the caller: ParseChallenge then
		/// keeps it, and BuildCredential strips the star. Resetting nonceCount restarts the nc
		/// sequence for the new nonce.
		/// </summary>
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
				// Keeps the first auth or auth-int option from the offered list, so
				// auth-conf,auth-int,auth yields auth-int. If neither is offered, qop becomes
				// empty and no client nonce is generated.
				if (qop.Length > 0) {
					string[] options = ByteSegments.SplitOnAny(qop, ",", true);
					qop = "";
					for (int i = 0; i < options.Length; i++) {
						if (options[i].Equals("auth") || options[i].Equals("auth-int")) {
							qop = options[i];
							break;
						}
					}
				}
				// A client nonce is made only when a qop was chosen and the caller supplied none:
				// the challenge fields plus random bytes are hashed, then encoded to text with
				// format 1.
				if (qop.Length > 0 && !cnonce.StartsWith("*")) {
					ByteBuffer buffer = new ByteBuffer();
					buffer.SetCharset(charset);
					buffer.AppendText(qop);
					buffer.AppendText(algorithm);
					buffer.AppendText(realm);
					buffer.AppendText(nonce);
					buffer.AppendText(opaque);
					buffer.Append(ArrayCopier.RandomBytes());
					SetNonce(EncodeToString(1, Hash(6, buffer.ToArray()), charset));
				}
			} else if (step == 2) {
				this.responseAuth = ContentParameter.FindValue(parameters, "rspauth");
			}
			step++;
		}

		/// <summary>
		/// Builds A1 from user, realm and password and A2 from method and uri, then hashes
		/// hex(A1):nonce:nc:cnonce:qop:hex(A2) into the response. It writes that response, with the
		/// other fields, as comma-separated parameters; each call uses up one nonceCount.
		/// </summary>
		public override string BuildCredential(string user, string password, string authorization) {
			String clientNonce = this.cnonce;
			if (clientNonce.StartsWith("*")) {
				clientNonce = ByteSegments.Slice(clientNonce, 1);
			}
			// nc is the current count as 4 big-endian bytes passed through format 8, the same step
			// ToHex uses. A count of 1 gives the bytes 00 00 00 01, and the post-increment makes
			// the next call use 2.
			byte[] count = Encode(8, ByteSegments.ToBigEndian((nonceCount++), 4));
			int hashAlgorithm = -1;
			if (algorithm.ToUpper().StartsWith("MD5")) {
				hashAlgorithm = 6;
			}
			ByteBuffer buffer = new ByteBuffer();
			buffer.SetCharset(charset);
			buffer.AppendText(user);
			buffer.Append(colon);
			buffer.AppendText(realm);
			buffer.Append(colon);
			buffer.AppendText(password);
			// For md5-sess, the user:realm:password hash is extended with the nonce, the client
			// nonce and, when given, the authorization identity, so A1 depends on this session.
			if (ByteSegments.EqualsIgnoreCase(algorithm, "md5-sess")) {
				buffer.SetBytes(Hash(hashAlgorithm, buffer.ToArray()));
				buffer.Append(colon);
				buffer.AppendText(this.nonce);
				buffer.Append(colon);
				buffer.AppendText(clientNonce);
				if (authorization != null && authorization.Length > 0) {
					buffer.Append(colon);
					buffer.AppendText(authorization);
				}
			}
			byte[] userData = buffer.ToArray();

			// SetText and SetBytes replace the buffer contents, so userData and methodData are
			// taken out with ToArray before each reset.
			buffer.SetText(method);
			buffer.Append(colon);
			buffer.AppendText(uri);
			if (ByteSegments.EqualsIgnoreCase(qop, "auth-int") || ByteSegments.EqualsIgnoreCase(qop, "auth-conf")) {
				buffer.Append(colon);
				buffer.AppendText(emptyHash);
			}
			byte[] methodData = buffer.ToArray();

			buffer.SetBytes(ToHex(Hash(hashAlgorithm, userData)));
			buffer.Append(colon);
			buffer.AppendText(nonce);
			buffer.Append(colon);
			buffer.Append(count);
			buffer.Append(colon);
			buffer.AppendText(clientNonce);
			buffer.Append(colon);
			buffer.AppendText(qop);
			buffer.Append(colon);
			buffer.Append(ToHex(Hash(hashAlgorithm, methodData)));
			
			byte[] response = ToHex(Hash(hashAlgorithm, buffer.ToArray())); //final response

			buffer.SetText(("username=\"" + user + "\""));
			buffer.AppendText((",realm=\"" + this.realm + "\""));
			buffer.AppendText((",nonce=\"" + this.nonce + "\""));
			buffer.AppendText((",cnonce=\"" + clientNonce + "\""));
			buffer.AppendText(",nc=").Append(count);
			if (this.qop.Length > 0) {
				buffer.AppendText((",qop=" + this.qop));
			}
			if (this.uri.Length > 0) {
				buffer.AppendText((",digest-uri=\"" + this.uri + "\""));
			}
			buffer.AppendText(",response=").Append(response);
			buffer.AppendText((",charset=" + this.charset));
			if (this.Variant != -1)
			{
				buffer.SetBytes(Encode(Variant, buffer.ToArray()));
			}
			string result = buffer.ToLatin1String();
			return result;
		}




	}

	sealed class HashComputer {
		public HashComputer(string algorithmName) {
			Algorithm = new HashFactory().Create(algorithmName);
			Initialize();
		}
		
		internal System.Security.Cryptography.HashAlgorithm Algorithm = null;


        /// <summary>
        /// Returns null for a null or empty name. Names are upper-cased first, so in FIPS mode a
        /// lower-case md5 is refused just like MD5.
        /// </summary>
        public static byte[] ComputeHash2(string algorithmName, byte[] data) {
			if (algorithmName == null || algorithmName.Length <= 0) return null;
			algorithmName = algorithmName.ToUpper();
			if (ClientContext.FipsMode && algorithmName.StartsWith("MD"))
			{
				throw new System.Security.Cryptography.CryptographicException("Hash algorithm \"" + algorithmName + "\" is not supported in FIPS compliance mode.");
			}
            System.Security.Cryptography.HashAlgorithm hash = new HashFactory().Create(algorithmName);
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

		/// <summary>
		/// Finalizes with an empty block, so all data must already have been passed through Update
		/// or TransformBlock.
		/// </summary>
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
