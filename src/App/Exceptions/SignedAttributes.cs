using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A PKCS#1 DigestInfo: the DigestAlg and the Digest.
	/// </summary>
	internal sealed class SignedAttributes : AsnNode {
		public DigestAlgorithm DigestAlg = new DigestAlgorithm();
		public MessageDigestValue Digest = new MessageDigestValue();

		/// <summary>
		/// Tag 0x30 writes a DER SEQUENCE, so DigestAlg must stay ahead of Digest.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, DigestAlg, Digest);
		}
	}
}
