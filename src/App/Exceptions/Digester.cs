using System;
using System.IO;
using Org.BouncyCastle.Utilities.Zlib;

namespace App.Exceptions {
	/// <summary>
	///   A streaming zlib (RFC 1950) compressor: each call returns the output made so far.
	/// </summary>
	internal sealed class Digester {
		private MemoryStream output = new MemoryStream();
		private ZOutputStream zlib;

		internal Digester() {
			// Each call returns only the bytes made since the last call. The result may be empty
			// while zlib is still buffering.
			zlib = new ZOutputStream(output, JZlib.Z_DEFAULT_COMPRESSION);
		}

		public byte[] Compress(byte[] data) {
			return Compress(data, 0, data.Length);
		}

		public byte[] Compress(byte[] buffer, int offset, int count) {
			zlib.Write(buffer, offset, count);
			return Take();
		}

		/// <summary>
		///   Finishes the stream (the Adler-32 trailer included) and returns the last output.
		/// </summary>
		public byte[] Finish() {
			// Call this once, after the last Compress. Without it the stream lacks its final block
			// and trailer.
			zlib.Finish();
			return Take();
		}

		private byte[] Take() {
			byte[] made = output.ToArray();
			// Emptying the buffer keeps the same bytes from being returned twice.
			output.SetLength(0);
			return made;
		}
	}
}
