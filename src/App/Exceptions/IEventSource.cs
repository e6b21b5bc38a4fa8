/*
 * Callbacks the NNTP component implements so its session engine can report headers, group
 * listings, overview lines, search hits and transfer progress, on top of the connection events it
 * inherits from IConnectionEventSink.
 */
namespace App.Exceptions {
	/// <summary>
	///   The NNTP events the Snntp component raises for NntpSession.
	/// </summary>
	internal interface IEventSource : IConnectionEventSink {
		void FireHeader(string field, string value);
		void FireGroupList(string group, int firstArticle, int lastArticle, bool canPost);
		void FireGroupOverview(int articleNumber, string subject, string from, string articleDate, string messageId, string references, int articleSize, int articleLines, string otherHeaders);
		void FireGroupSearch(int articleNumber, string header);
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
	}
}
