using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS SignerInfo: version S, signer k, digest algorithm Y, signed attributes t ([0], absent unless
	///   set), signature algorithm N and signature aga.
	/// </summary>
	internal sealed class SignerInfo : AsnNode {
		public AsnInteger S = new AsnInteger();
		public IssuerSerial k = new IssuerSerial();
		public DigestAlgorithm Y = new DigestAlgorithm();
		public AsnSet<Attribute> t = new AsnSet<Attribute>(0xA0);
		public DigestAlgorithm N = new DigestAlgorithm();
		public MessageDigestValue aga = new MessageDigestValue();

		internal SignerInfo() {
			t.g(false);
		}

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, S, k, Y, t, N, aga);
		}
	}
}
