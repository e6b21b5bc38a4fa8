using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS ContentInfo (or EncapsulatedContentInfo): the content type f and the [0] EXPLICIT content b.
	/// </summary>
	internal sealed class ContentInfo : AsnNode {
		public AttributeType f = new AttributeType();
		public ExplicitNode b = new ExplicitNode();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, f, b);
		}
	}
}
