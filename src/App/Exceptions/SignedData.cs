using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CMS SignedData: Version, DigestAlgs, EncapContent, Certificates, SignerInfos.
	/// </summary>
	internal sealed class SignedData : AsnNode {
		public AsnInteger Version = new AsnInteger();
		public AsnSet<DigestAlgorithm> DigestAlgs = new AsnSet<DigestAlgorithm>();
		public ContentInfo EncapContent = new ContentInfo();
		public CertificateSet Certificates = new CertificateSet();
		public AsnSet<SignerInfo> SignerInfos = new AsnSet<SignerInfo>();

		/// <summary>
		/// Written as one SEQUENCE (tag 0x30) with the fields in CMS order. Reordering the
		/// arguments changes the encoding.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, Version, DigestAlgs, EncapContent, Certificates, SignerInfos);
		}
	}
}
