namespace App.Exceptions {
	/// <summary>
	///   The SMTP events the Sfilemailer component raises for its engine.
	/// </summary>
	internal interface ClientEventSink : IConnectionEventSink {
		void FireTransfer(int direction, long bytesTransferred, int percentDone);
	}
}
