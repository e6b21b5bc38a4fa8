namespace App.Exceptions {
	/// <summary>
	///   The events the Mime component raises for its engine.
	/// </summary>
	internal interface IMimeComponent {
		void FireError(int errorCode, string description);
		void FireHeader(int partIndex, string field, byte[] value);
		void FireProgress(int percentDone);
	}
}
