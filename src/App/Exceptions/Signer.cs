using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;

namespace App.Exceptions {
	/// <summary>
	///   The RSA private-key operation over a DER DigestInfo (PKCS#1 v1.5 block type 1); nothing is hashed again.
	/// </summary>
	internal static class Signer {
		public static byte[] Sign(byte[] digestInfo, AsymmetricKeyParameter key, RSA platformKey, bool pkcs1) {
			if (key == null) throw new EngineException(222, "No digital id was specified.");
			// Private-key PKCS#1 v1.5 padding over the blinded RSA engine. Init with true and a
			// private key gives the signing block.
			Pkcs1Encoding rsa = new Pkcs1Encoding(new RsaBlindedEngine());
			rsa.Init(true, key);
			return rsa.ProcessBlock(digestInfo, 0, digestInfo.Length);
		}
	}
}
