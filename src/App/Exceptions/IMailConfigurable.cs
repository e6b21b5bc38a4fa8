namespace App.Exceptions {
	/// <summary>
	///   The SMTP events the Ssmtp component (and the other MailSender owners) raise for MailSender.
	/// </summary>
	internal interface IMailConfigurable : IConnectionEventSink {
		void FireExpand(string address);
		void FireTransfer(int direction, long bytesTransferred, int percentDone);
	}
}
