// Stand-in for the CryptoAPI CERT_CHAIN_POLICY_STATUS: the result of a chain policy check.
namespace nsoftware.Sys.Internal.Public {
	internal struct CERT_CHAIN_POLICY_STATUS {
		public uint dwError;
	}
}
