using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS CompressedData (RFC 3274): version 0, the compression algorithm a and the content c.
	/// </summary>
	internal sealed class MimeEnvelope : AsnNode {
		private AsnInteger version = new AsnInteger();
		public DigestAlgorithm a = new DigestAlgorithm();
		public ContentInfo c = new ContentInfo();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, version, a, c);
		}
	}
}
