using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS Attribute: its Type and its SET OF Values.
	/// </summary>
	internal sealed class Attribute : AsnNode {
		public AttributeType Type = new AttributeType();
		public AsnSet<AsnNode> Values = new AsnSet<AsnNode>();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// A SEQUENCE of Type then Values, in that order; the streaming state is passed on to
			// both.
			WriteConstructed(output, 0x30, streamed, Type, Values);
		}
	}
}
