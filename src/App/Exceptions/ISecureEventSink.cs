namespace App.Exceptions {
	/// <summary>
	///   The TLS events a protocol component raises for its engine's connection.
	/// </summary>
	internal interface ISecureEventSink {
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
		void FireSSLStatus(string message);
	}
}
