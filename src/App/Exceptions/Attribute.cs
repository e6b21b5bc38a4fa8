using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS Attribute: its type h and its SET OF values afn.
	/// </summary>
	internal sealed class Attribute : AsnNode {
		public AttributeType h = new AttributeType();
		public AsnSet<AsnNode> afn = new AsnSet<AsnNode>();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, h, afn);
		}
	}
}
