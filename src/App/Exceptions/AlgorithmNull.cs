using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   The place of streamed content: while streaming, an open constructed OCTET STRING whose chunks go at
	///   the marked offset; in DER, an empty OCTET STRING.
	/// </summary>
	internal sealed class AlgorithmNull : AsnNode {
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			if (streamed == null) {
				WritePrimitive(output, 0x04, ClientContext.EmptyBytes);
				return;
			}
			output.WriteByte(0x24);
			output.WriteByte(0x80);
			// Records where the end-of-contents octets start, so streamed chunks can be inserted
			// before them.
			streamed.ContentOffset = (int)output.Position;
			output.WriteByte(0);
			output.WriteByte(0);
		}
	}
}
