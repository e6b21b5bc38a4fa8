using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An IssuerAndSerialNumber: the issuer Name O and the serial number X.
	/// </summary>
	internal sealed class IssuerSerial : AsnNode {
		public RawNode O = new RawNode();
		public AsnInteger X = new AsnInteger();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, O, X);
		}
	}
}
