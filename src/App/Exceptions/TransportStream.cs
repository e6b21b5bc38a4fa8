namespace App.Exceptions {
	/// <summary>
	///   The connection under a TLS channel: it sends the records, takes the decrypted data and hears how
	///   the session goes.
	/// </summary>
	internal interface TransportStream {
		void WriteToNetwork(byte[] buffer, int offset, int length, int dataType, int plainLength);
		int OnDecryptedData(byte[] buffer, int offset, int length);
		void OnChannelClosed(bool closed);
		void OnDataSent(byte[] sent);
		void OnChannelError(CodedException error);
		void OnHandshakeFinished();
	}
}
