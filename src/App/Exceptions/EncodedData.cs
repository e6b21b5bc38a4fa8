namespace App.Exceptions {
	/// <summary>
	///   An encoding (Q) and the offset (f) where streamed content is to be inserted.
	/// </summary>
	internal sealed class EncodedData {
		public byte[] Q = ClientContext.EmptyBytes;
		public int f = 0;
	}
}
