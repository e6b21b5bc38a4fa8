namespace App.Exceptions {
	/// <summary>
	///   The S/MIME events the Smime component (and SecureMailer for its owner) raise.
	/// </summary>
	internal interface ISmimeComponent {
		void FireError(int code, string description);
		void FireRecipientInfo(string issuer, string serialNumber, string encryptionAlgorithm);
		void FireSignerCertInfo(string issuer, string serialNumber);
	}
}
