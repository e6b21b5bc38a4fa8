namespace App.Exceptions {
	/// <summary>
	///   An Encoding and the offset (ContentOffset) where streamed content is to be inserted.
	/// </summary>
	internal sealed class EncodedData {
		public byte[] Encoding = ClientContext.EmptyBytes;
		/// <summary>
		/// ContentOffset is a position within Encoding.
		/// </summary>
		public int ContentOffset = 0;
	}
}
