using System.IO;
using Org.BouncyCastle.Asn1.X509;

namespace App.Exceptions {
	/// <summary>
	///   An X.509 certificate kept as its DER, with the issuer and serial number of its TBSCertificate J.
	/// </summary>
	internal sealed class CertificateHolder : AsnNode {
		public TbsCertificate J = new TbsCertificate();
		private byte[] der = ClientContext.EmptyBytes;

		public void d(byte[] encoded) {
			X509CertificateStructure structure = X509CertificateStructure.GetInstance(encoded);
			J.t.der = structure.Issuer.GetEncoded("DER");
			J.afv.content = structure.SerialNumber.Value.ToByteArray();
			der = encoded;
		}

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			output.Write(der, 0, der.Length);
		}
	}
}
