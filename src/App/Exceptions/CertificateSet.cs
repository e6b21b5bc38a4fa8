namespace App.Exceptions {
	/// <summary>
	///   The [0] IMPLICIT SET OF certificates of a SignedData.
	/// </summary>
	internal sealed class CertificateSet : AsnSet<CertificateEntry> {
		internal CertificateSet() : base(0xA0) {
		}
	}
}
