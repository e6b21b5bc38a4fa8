/*
 * Setters choose the host, target name, certificate checking, credentials and event owner; the
 * other calls start the handshake over a transport stream, pass in received bytes, write outgoing
 * data and shut down.
 */
namespace App.Exceptions {
	/// <summary>
	///   A TLS channel over a connection.
	/// </summary>
	internal interface ISecureChannel {
		void SetHostName(string serviceName);
		void SetTargetName(string principalName);
		void SetValidateCertificate(bool checkCertNames);
		void SetCertificateProvider(nsoftware.Sys.Internal.Public.Certificate externalCreds);
		void SetSslEvents(SslEventHandlers sslExec);
		void StartHandshake(TransportStream sslImpl);
		void AppendReceivedData(byte[] buffer, int index, int len);
		void WriteEncrypted(byte[] buffer, int index, int len, int dataType);
		void Shutdown();
	}
}
