using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An output stream to a file, created or truncated unless appending.
	/// </summary>
	internal sealed class FileOpener : MessageStreamAdapter {
		internal FileOpener(string path) : this(path, false) {
		}

		internal FileOpener(FileReference file) : this(file.GetPath(), false) {
		}

		internal FileOpener(string path, bool append) : base(FileReference.OpenStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read)) {
		}
	}
}
