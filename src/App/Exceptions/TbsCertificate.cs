namespace App.Exceptions {
	/// <summary>
	///   The parts of a TBSCertificate the signer needs: issuer t and serial number afv.
	/// </summary>
	internal sealed class TbsCertificate {
		public RawNode t = new RawNode();
		public AsnInteger afv = new AsnInteger();
	}
}
