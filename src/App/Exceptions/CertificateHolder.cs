using System.IO;
using Org.BouncyCastle.Asn1.X509;

namespace App.Exceptions {
	/// <summary>
	///   An X.509 certificate kept as its DER, with the issuer and serial number of its TbsCertificate.
	/// </summary>
	internal sealed class CertificateHolder : AsnNode {
		public TbsCertificate TbsCertificate = new TbsCertificate();
		private byte[] der = ClientContext.EmptyBytes;

		/// <summary>
		/// Reads the issuer and serial number from the DER so they can be used without re-parsing,
		/// and keeps the DER itself for output.
		/// </summary>
		public void SetEncoded(byte[] encoded) {
			X509CertificateStructure structure = X509CertificateStructure.GetInstance(encoded);
			TbsCertificate.Issuer.der = structure.Issuer.GetEncoded("DER");
			// ToByteArray gives the signed big-endian form, so a serial with its top bit set gains
			// a leading zero byte.
			TbsCertificate.SerialNumber.content = structure.SerialNumber.Value.ToByteArray();
			der = encoded;
		}

		/// <summary>
		/// Writes the kept DER unchanged, so the certificate and its signature come out byte for
		/// byte as received.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			output.Write(der, 0, der.Length);
		}
	}
}
