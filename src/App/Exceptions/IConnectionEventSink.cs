namespace App.Exceptions {
	/// <summary>
	///   The events every protocol component raises for its engine.
	/// </summary>
	internal interface IConnectionEventSink {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireError(int errorCode, string description);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		void FireEndTransfer(int direction);
	}
}
