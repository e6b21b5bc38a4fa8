using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CertificateChoices entry: the Certificate.
	/// </summary>
	internal sealed class CertificateEntry : AsnNode {
		public CertificateHolder Certificate;

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// Written as the certificate's own encoding, with no wrapper added.
			Certificate.Encode(output, streamed);
		}
	}
}
