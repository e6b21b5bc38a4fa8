using System;
using System.IO;

namespace App.Exceptions
{

	/// <summary>
	///   A read-only stream over a file.
	/// </summary>
	internal sealed class FileBackedStream : MessageStreamAdapter
	{
		/// <summary>
		///   Initializes a new instance of the FileBackedStream class for the
		///   path of the given file reference.
		/// </summary>
		/// <param name="file">
		///  The file reference whose path is opened.
		/// </param>
		internal FileBackedStream(FileReference file) : this(file.GetPath())
		{
		}

		/// <summary>
		///   Initializes a new instance of the FileBackedStream class for
		///  the specified path, and uses Read for the System.IO.FileAccess
		///  parameter.
		/// </summary>
		/// <param name="path">
		///  The name of the file to open.
		/// </param>
		internal FileBackedStream(String path)
		{
			try
			{
				// ReadWrite sharing lets the file open while other handles still read or write it.
				stream = FileReference.OpenStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			catch (IOException)
			{
				// An IOException is passed on unchanged instead of being wrapped again.
				throw;
			}
			catch (Exception e)
			{
				// Any other failure becomes an IOException, so callers need to catch only one
				// exception type.
				throw new IOException(e.Message, e);
			}
		}	
	}
}
