namespace App.Exceptions {
	/// <summary>
	///   The parts of a TBSCertificate the signer needs: Issuer and SerialNumber.
	/// </summary>
	internal sealed class TbsCertificate {
		/// <summary>
		/// Issuer and serial number together name the certificate.
		/// </summary>
		public RawNode Issuer = new RawNode();
		public AsnInteger SerialNumber = new AsnInteger();
	}
}
