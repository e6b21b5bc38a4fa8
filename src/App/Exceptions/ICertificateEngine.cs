namespace App.Exceptions {
	/// <summary>
	///   The events the certificate manager (CertificateSession) raises for its owner.
	/// </summary>
	internal interface ICertificateEngine {
		void FireCertChain(byte[] cert, string storeName, string subjectRDN, string serialNumber, int ChainCertCount, int ChainStatus);
		void FireCertList(byte[] certEncoded, string subject, string issuer, string serialNumber, bool hasPrivateKey);
		void FireKeyList(string keyName, int location, string keyType, int keyLength);
		void FireError(int errorCode, string description);
		void FireStoreList(string storeName);
	}
}
