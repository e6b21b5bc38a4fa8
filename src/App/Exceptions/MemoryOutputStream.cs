using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An output stream to memory; its contents stay readable after it is closed.
	/// </summary>
	internal sealed class MemoryOutputStream : MessageStreamAdapter {
		internal MemoryOutputStream() : base(new MemoryStream()) {
		}

		public byte[] ToArray() {
			// MemoryStream.ToArray still works after the stream is closed.
			return ((MemoryStream)stream).ToArray();
		}
	}
}
