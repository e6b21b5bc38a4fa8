using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;

namespace App.Exceptions {
	/// <summary>
	///   Creates a hash algorithm by name: MD5, SHA-1, SHA-224, SHA-256, SHA-384, SHA-512 (with or without the dash).
	/// </summary>
	internal class HashFactory {
		public HashAlgorithm Create(string name) {
			// Case and dashes are ignored, so "sha-256" and "SHA256" match. Null or an unknown
			// name throws CryptographicException.
			switch ((name == null) ? "" : name.ToUpper().Replace("-", "")) {
				case "MD5": return MD5.Create();
				case "SHA1": return SHA1.Create();
				case "SHA224": return new Sha224();
				case "SHA256": return SHA256.Create();
				case "SHA384": return SHA384.Create();
				case "SHA512": return SHA512.Create();
			}
			throw new CryptographicException("Unsupported hash algorithm: " + name);
		}

		/// <summary>
		///   SHA-224, which the framework lacks, on BouncyCastle's digest.
		/// </summary>
		private sealed class Sha224 : HashAlgorithm {
			private Sha224Digest digest = new Sha224Digest();

			internal Sha224() {
				// HashSizeValue is in bits. The digest is 28 bytes.
				HashSizeValue = 224;
			}

			public override void Initialize() {
				// Resetting the digest lets the same instance compute another hash after
				// ComputeHash.
				digest.Reset();
			}

			protected override void HashCore(byte[] data, int offset, int count) {
				digest.BlockUpdate(data, offset, count);
			}

			protected override byte[] HashFinal() {
				byte[] result = new byte[digest.GetDigestSize()];
				digest.DoFinal(result, 0);
				return result;
			}
		}
	}
}
