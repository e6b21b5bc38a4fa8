// Stand-in for the SSPI SecPkgContext_StreamSizes: the sizes of a TLS record around its data.
namespace nsoftware.Sys.Internal.Public {
	internal struct SecPkgContext_StreamSizes {
		public int cbHeader;
		public int cbMaximumMessage;
		public int cbTrailer;
	}
}
