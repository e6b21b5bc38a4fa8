using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS ContentInfo (or EncapsulatedContentInfo): the ContentType and the [0] EXPLICIT Content.
	/// </summary>
	internal sealed class ContentInfo : AsnNode {
		public AttributeType ContentType = new AttributeType();
		public ExplicitNode Content = new ExplicitNode();

		/// <summary>
		/// A SEQUENCE (0x30) with ContentType first, then Content. ASN.1 fixes this order.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, ContentType, Content);
		}
	}
}
