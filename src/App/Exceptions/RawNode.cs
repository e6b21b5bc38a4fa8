using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A node kept as the DER it was read from (a Name, a certificate).
	/// </summary>
	internal sealed class RawNode : AsnNode {
		internal byte[] der = ClientContext.EmptyBytes;

		/// <summary>
		/// Writes the stored DER unchanged. An empty array writes nothing.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			output.Write(der, 0, der.Length);
		}
	}
}
