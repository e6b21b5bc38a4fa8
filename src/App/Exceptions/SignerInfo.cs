using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS SignerInfo: Version, SignerId, DigestAlg, SignedAttrs ([0], absent unless set), SignatureAlg
	///   and Signature.
	/// </summary>
	internal sealed class SignerInfo : AsnNode {
		public AsnInteger Version = new AsnInteger();
		public IssuerSerial SignerId = new IssuerSerial();
		public DigestAlgorithm DigestAlg = new DigestAlgorithm();
		/// <summary>
		/// 0xA0 is the context-specific constructed tag [0], replacing the SET tag.
		/// </summary>
		public AsnSet<Attribute> SignedAttrs = new AsnSet<Attribute>(0xA0);
		public DigestAlgorithm SignatureAlg = new DigestAlgorithm();
		public MessageDigestValue Signature = new MessageDigestValue();

		internal SignerInfo() {
			// Left out of the encoding until set present, so a SignerInfo without signed
			// attributes has no [0] element.
			SignedAttrs.SetPresent(false);
		}

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, Version, SignerId, DigestAlg, SignedAttrs, SignatureAlg, Signature);
		}
	}
}
