// Stand-in for an SSPI handle (CredHandle/CtxtHandle): it holds the credentials or the TLS session.
namespace nsoftware.Sys.Internal.Public {
	internal sealed class SecHandle {
		internal CertContext ClientCertificate;
		internal TlsSession Session;
	}
}
