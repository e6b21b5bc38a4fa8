/*
 * Callbacks the IMAP component implements for its session engine: headers, ACL entries, mailbox
 * listings, per-message summaries and MIME part details, plus transfer progress, beside the
 * inherited connection events.
 */
namespace App.Exceptions {
	/// <summary>
	///   The IMAP events the Simap component raises for ImapSession.
	/// </summary>
	internal interface ImapEventSink : IConnectionEventSink {
		void FireHeader(string field, string value);
		void FireMailboxACL(string mailbox, string user, string rights);
		void FireMailboxList(string mailbox, string separator, string flags);
		void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size);
		void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition);
		/// <summary>
		/// Transferred text comes as a string here, not as bytes with an end-of-line flag.
		/// </summary>
		void FireTransfer(int direction, long bytesTransferred, int percentDone, string text);
	}
}
