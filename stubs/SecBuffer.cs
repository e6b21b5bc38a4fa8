// Stand-in for an SSPI SecBuffer: a typed byte range (1 data, 2 token, 5 extra bytes left unread).
namespace nsoftware.Sys.Internal.Public {
	internal struct SecBuffer {
		public int cbBuffer;
		public uint BufferType;
		internal byte[] Data;
		internal int Offset;
	}
}
