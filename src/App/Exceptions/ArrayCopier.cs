using System;
using System.Security.Cryptography;

namespace App.Exceptions {
	internal static class ArrayCopier {
		public static void Copy(Array src, int srcPos, Array dst, int dstPos, int length) {
			Array.Copy(src, srcPos, dst, dstPos, length);
		}

		/// <summary>
		///   Fresh random bytes (the client nonce seed).
		/// </summary>
		public static byte[] RandomBytes() {
			// 16 bytes from a cryptographic generator; DigestAuth hashes them with the challenge
			// fields to make the client nonce.
			byte[] bytes = new byte[16];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
			return bytes;
		}
	}
}
