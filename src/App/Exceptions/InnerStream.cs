using System;

namespace App.Exceptions {
	/// <summary>
	///   Passes a MIME entity through and hashes what was read; GetDigest() is the digest so far.
	/// </summary>
	internal sealed class InnerStream : MessageStreamAdapter {
		private MessageStreamAdapter source;
		private HashComputer hash;

		internal InnerStream(MessageStreamAdapter source, string hashName) {
			this.source = source;
			hash = new HashComputer(hashName);
		}

		public override int ReadBlock(byte[] b, int offset, int count) {
			int read = source.ReadBlock(b, offset, count);
			// Only bytes actually read are hashed. A short read adds just its bytes, and a return
			// of 0 or less adds nothing.
			if (read > 0) hash.TransformBlock(b, offset, read);
			return read;
		}

		public override int ReadByte() {
			byte[] one = new byte[1];
			// Goes through ReadBlock so the single byte is hashed too.
			return (ReadBlock(one, 0, 1) > 0) ? one[0] : -1;
		}

		public override int Available() {
			return source.Available();
		}

		public override void Close() {
			source.Close();
		}

		public byte[] GetDigest() {
			return hash.GetHash();
		}
	}
}
