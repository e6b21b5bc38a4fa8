using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An IssuerAndSerialNumber: the Issuer Name and the SerialNumber.
	/// </summary>
	internal sealed class IssuerSerial : AsnNode {
		public RawNode Issuer = new RawNode();
		public AsnInteger SerialNumber = new AsnInteger();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// A SEQUENCE (tag 0x30) holding the Issuer and then the SerialNumber, in that fixed
			// order.
			WriteConstructed(output, 0x30, streamed, Issuer, SerialNumber);
		}
	}
}
