using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An INTEGER: the Value, or the content octets read from a certificate.
	/// </summary>
	internal sealed class AsnInteger : AsnNode {
		public long Value = 0;
		internal byte[] content;

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// Content read from a certificate wins. Once Value is encoded as minimal
			// two's-complement octets, it is kept, so later changes to Value are not written.
			if (content == null) {
				content = new Org.BouncyCastle.Math.BigInteger(Value.ToString()).ToByteArray();
			}
			WritePrimitive(output, 0x02, content);
		}
	}
}
