using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A [0] EXPLICIT wrapper around the Inner node.
	/// </summary>
	internal sealed class ExplicitNode : AsnNode {
		public AsnNode Inner;

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0xA0, streamed, Inner);
		}
	}
}
