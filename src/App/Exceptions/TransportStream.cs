namespace App.Exceptions {
	/// <summary>
	///   The connection under a TLS channel: it sends the records, takes the decrypted data and hears how
	///   the session goes.
	/// </summary>
	internal interface TransportStream {
		void G(byte[] buffer, int offset, int length, int dataType, int plainLength);
		int n(byte[] buffer, int offset, int length);
		void hc(bool closed);
		void hM(byte[] sent);
		void hL(CodedException error);
		void Dh();
	}
}
