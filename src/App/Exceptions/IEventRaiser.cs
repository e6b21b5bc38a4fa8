namespace App.Exceptions {
	/// <summary>
	///   The POP3 events the Spop component raises for Pop3Client.
	/// </summary>
	internal interface IEventRaiser : IConnectionEventSink {
		void FireHeader(string field, string value);
		void FireMessageList(int messageNumber, string messageUID, int messageSize);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
	}
}
