// Lists the messages of an IMAP mailbox with the Simap component.
// Usage: mono ListMessages.exe server user password [mailbox]
using System;
using nsoftware.ValroNix;

class Program {
	static int Main(string[] args) {
		if (args.Length < 3) {
			Console.WriteLine("usage: ListMessages server user password [mailbox]");
			return 2;
		}
		try {
			Simap imap = new Simap();
			imap.MailServer = args[0];
			imap.User = args[1];
			imap.Password = args[2];
			imap.OnMessageInfo += (sender, e) => Console.WriteLine("{0,6}  {1,-30}  {2}", e.MessageId, e.From, e.Subject);
			imap.Connect();
			imap.Mailbox = (args.Length > 3) ? args[3] : "INBOX";
			imap.SelectMailbox();
			Console.WriteLine("{0} messages in {1}", imap.MessageCount, imap.Mailbox);
			if (imap.MessageCount > 0) {
				imap.MessageSet = "1:*";
				imap.FetchMessageInfo();
			}
			imap.Disconnect();
			return 0;
		} catch (Exception e) {
			Console.WriteLine("Error: " + e.Message);
			return 1;
		}
	}
}
