// Stand-in for the SSPI SecPkgContext_ConnectionInfo: the negotiated protocol and algorithms.
namespace nsoftware.Sys.Internal.Public {
	internal struct SecPkgContext_ConnectionInfo {
		public int dwProtocol;
		public int aiCipher;
		public int dwCipherStrength;
		public int aiHash;
		public int dwHashStrength;
		public int aiExch;
		public int dwExchStrength;
	}
}
