namespace App.Exceptions {
	/// <summary>
	///   The owner of a TLS channel, told of its progress and asked to accept the server's certificate.
	/// </summary>
	internal interface SslEventHandlers {
		void FireSSLStatus(string message);
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
	}
}
