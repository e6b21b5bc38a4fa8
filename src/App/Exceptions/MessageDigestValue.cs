using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An OCTET STRING (Octets).
	/// </summary>
	internal sealed class MessageDigestValue : AsnNode {
		public byte[] Octets = ClientContext.EmptyBytes;

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// A null Octets is written as an empty OCTET STRING (tag 0x04).
			WritePrimitive(output, 0x04, Octets == null ? ClientContext.EmptyBytes : Octets);
		}
	}
}
