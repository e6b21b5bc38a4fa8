using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS SignedData: version r, digest algorithms Y, content agc, certificates a, signer infos agd.
	/// </summary>
	internal sealed class SignedData : AsnNode {
		public AsnInteger r = new AsnInteger();
		public AsnSet<DigestAlgorithm> Y = new AsnSet<DigestAlgorithm>();
		public ContentInfo agc = new ContentInfo();
		public CertificateSet a = new CertificateSet();
		public AsnSet<SignerInfo> agd = new AsnSet<SignerInfo>();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, r, Y, agc, a, agd);
		}
	}
}
