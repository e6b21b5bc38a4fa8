using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS CompressedData (RFC 3274): version 0, the CompressionAlg and the Content.
	/// </summary>
	internal sealed class MimeEnvelope : AsnNode {
		private AsnInteger version = new AsnInteger();
		public DigestAlgorithm CompressionAlg = new DigestAlgorithm();
		public ContentInfo Content = new ContentInfo();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// The three fields are written in declaration order inside one SEQUENCE (tag 0x30).
			// Reordering them changes the encoding.
			WriteConstructed(output, 0x30, streamed, version, CompressionAlg, Content);
		}
	}
}
