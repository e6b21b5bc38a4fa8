using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A CertificateChoices entry: the certificate Y.
	/// </summary>
	internal sealed class CertificateEntry : AsnNode {
		public CertificateHolder Y;

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			Y.Encode(output, streamed);
		}
	}
}
