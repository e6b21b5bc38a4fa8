using System.IO;

namespace App.Exceptions
{
	/// <summary> 
	///    A Stream that supports read and seek access to a memory array.        
	///  </summary>
	internal sealed class ByteArrayStream : MessageStreamAdapter
	{
		/// <summary> 
		///    Initializes a new instance of the ByteArrayStream class which contains an array of bytes.                 
		///  </summary>
		/// <param name="buffer">The array of bytes from which this instance is created. </param>
		internal ByteArrayStream(byte[] buffer) : base(new MemoryStream(buffer))
		{
		}


		/// <summary> 
		///    Initializes a new instance of the ByteArrayStream class based on the specified region (index) of an array of bytes.                 
		///  </summary>
		/// <param name="buffer">The array of bytes from which this instance is created. </param>
		/// <param name="index">The index into <c>buffer</c> at which the stream begins. </param>
		/// <param name="count">The length of the stream in bytes. </param>
		internal ByteArrayStream(byte[] buffer, int index, int count) : base(new MemoryStream(buffer, index, count))
		{
		}

	}
}
