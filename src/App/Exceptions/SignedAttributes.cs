using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A PKCS#1 DigestInfo: the digest algorithm a and the digest D.
	/// </summary>
	internal sealed class SignedAttributes : AsnNode {
		public DigestAlgorithm a = new DigestAlgorithm();
		public MessageDigestValue D = new MessageDigestValue();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, a, D);
		}
	}
}
