using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An OCTET STRING (hd).
	/// </summary>
	internal sealed class MessageDigestValue : AsnNode {
		public byte[] hd = ClientContext.EmptyBytes;

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WritePrimitive(output, 0x04, hd == null ? ClientContext.EmptyBytes : hd);
		}
	}
}
