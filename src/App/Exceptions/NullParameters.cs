using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An ASN.1 NULL.
	/// </summary>
	internal sealed class NullParameters : AsnNode {
		/// <summary>
		/// DER NULL: tag 0x05 with zero-length content.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WritePrimitive(output, 0x05, ClientContext.EmptyBytes);
		}
	}
}
