/*
 * Drives an NNTP client session. Public setters fill the header and query fields, and each public
 * verb calls Execute, which runs DoAction. DoAction connects and logs in if needed, sends one
 * command through SendCommand and, for multi-line replies, waits in ReceiveResponse. Incoming data
 * reaches OnDataReceived, which acts on receiveState to parse article headers, copy body lines, or
 * parse group, overview and XPAT lines, and sets the state back to 0 at the terminating line to
 * end the wait. Parsed items are stored in the headers, groups and overviews lists and are also
 * passed to the event sink. Only one action runs at a time, because currentAction guards entry
 * until the action finishes.
 */
using System;

namespace App.Exceptions
{
	internal class NntpSession : IAuthSettings
	{
		/// <summary>
		/// Body bytes counted in the current reply, including 2 for each line break, and passed to
		/// transfer events. ReceiveResponse resets it.
		/// </summary>
		private int bytesReceived = 0;

		/// <summary>
		/// Action code that DoAction is running, or 0 when idle. Any new action started while it is
		/// non-zero is refused as busy.
		/// </summary>
		private int currentAction = 0;

		/// <summary>
		/// Parser state for OnDataReceived: 0 passes data to the base class, 1 reads article
		/// headers, 2 and 3 read body lines, 4 reads group list lines, 5 overview lines and 6 XPAT
		/// result lines. Reaching 0 ends the ReceiveResponse loop.
		/// </summary>
		private int receiveState = 0;

		/// <summary>
		/// Maximum number of body lines kept in bodyBuffer, where 0 means no limit. Lines past the
		/// limit are still written to the output.
		/// </summary>
		private int bodyLineLimit = 0;

		/// <summary>
		/// Width passed to header encoding and folding when posting. SetLineWidth keeps it at 0 or
		/// above.
		/// </summary>
		private int lineWidth = 80;

		/// <summary>
		/// Counters from the last GROUP reply. The int getters return -1 when a value is above int
		/// range.
		/// </summary>
		private long firstArticle = 0;

		private long lastArticle = 0;

		private long articleCount = 0;

		private int bodyLineCount = 0;

		/// <summary>
		/// Scratch values for one LIST or NEWGROUPS line, readable through ReadSetting while that
		/// line is parsed and reset to 0 afterwards.
		/// </summary>
		private long groupListFirstArticle = 0;

		private long groupListLastArticle = 0;

		/// <summary>
		/// Scratch values for one XOVER line, handled the same way as the group list values.
		/// </summary>
		private long overviewArticleNumber = 0;

		private long overviewArticleSize = 0;

		private long overviewArticleLines = 0;

		/// <summary>
		/// Scratch article number for one XPAT line, reset to 0 once the line is handled.
		/// </summary>
		private long searchArticleNumber = 0;

		/// <summary>
		/// Header values used when posting and filled while reading article headers. Incoming
		/// values are appended, so PrepareArticle clears them first.
		/// </summary>
		private String from = "";

		private String replyTo = "";

		private String subject = "";

		private String newsgroups = "";

		private String references = "";

		private String organization = "";

		private String extraHeaders = "";

		private String rawCommand = "";

		/// <summary>
		/// Header text of the last article, built only when bodyCaptureSize is non-zero.
		/// </summary>
		private TextBuffer articleText = null;

		/// <summary>
		/// Body bytes, set by SetBodyText for posting or captured while receiving. Null means there
		/// is no body.
		/// </summary>
		private ByteBuffer bodyBuffer = null;

		private String userName = "";

		private String password = "";

		private String currentGroup = "";

		private String articleId = "";

		/// <summary>
		/// Name of the most recent named header, so continuation lines without a name are credited
		/// to it.
		/// </summary>
		private String lastHeaderName = "";

		/// <summary>
		/// Date and time argument sent after NEWGROUPS.
		/// </summary>
		private String newGroupsDate = "000101 000000";

		/// <summary>
		/// Range argument sent after XOVER.
		/// </summary>
		private String overviewRange = "-";

		private String xpatHeader = "";

		private String xpatPattern = "";

		private String xpatRange = "";

		/// <summary>
		/// Collects one list line across partial chunks in states 4 to 6.
		/// </summary>
		private ByteBuffer lineBuffer = new ByteBuffer();

		/// <summary>
		/// True when the next body chunk begins a new line, so dot handling is applied only at line
		/// starts.
		/// </summary>
		private Boolean lineStart = false;

		private String date = "";

		private String messageId = "";

		private IEventSource eventSink = null;

		private ObjectList headers = new ObjectList();

		private ObjectList overviews = new ObjectList();

		private ObjectList groups = new ObjectList();

		/// <summary>
		/// Caps on entries stored in headers, overviews and groups, where -1 means no cap. Events
		/// still fire for every item.
		/// </summary>
		private int headerLimit = -1;

		private int articleInfoLimit = -1;

		private int groupInfoLimit = -1;

		/// <summary>
		/// Port 563 is chosen when SSL is already enabled, otherwise the standard NNTP port 119.
		/// Failures from the two setters are ignored so construction always completes, and lines
		/// end with CRLF as NNTP requires.
		/// </summary>
		public NntpSession(Object owner, Object context) : base(owner, context)
		{
			if (owner is IEventSource)
				eventSink = (IEventSource) owner;
			try
			{
				SetLineLimit(5000);
				SetRemotePort(sslEnabled ? 563 : 119);
			}
			catch (EngineException)
			{
			}
			defaultPort = 119;
			SetLineEnd(ClientContext.CrLf);
			ResetFields();
		}

		public override void SetEventSink(Object sink)
		{
			if (sink is IEventSource)
				eventSink = (IEventSource) sink;
			base.SetEventSink(sink);
		}

		/// <summary>
		/// For the four limits, a query returns the value, and any other call stores args.GetInt()
		/// and then falls through to return an empty string. The article counters and scratch
		/// values are read-only and return their value in both cases. Unknown names go to the base
		/// class.
		/// </summary>
		protected internal override String ReadSetting(CommandArgs args)
		{
			if (args.NameIs("MaxHeaderLength"))
			{
				if (args.IsQuery())
					return "" + GetLineWidth();
				SetLineWidth(args.GetInt());
			}
			else if (args.NameIs("ArticleInfoLimit"))
			{
				if (args.IsQuery())
					return "" + articleInfoLimit;
				articleInfoLimit = args.GetInt();
			}
			else if (args.NameIs("GroupInfoLimit"))
			{
				if (args.IsQuery())
					return "" + groupInfoLimit;
				groupInfoLimit = args.GetInt();
			}
			else if (args.NameIs("HeaderLimit"))
			{
				if (args.IsQuery())
					return "" + headerLimit;
				headerLimit = args.GetInt();
			}
			else if (args.NameIs("ArticleCount"))
			{
				return "" + articleCount;
			}
			else if (args.NameIs("FirstArticle"))
			{
				return "" + firstArticle;
			}
			else if (args.NameIs("LastArticle"))
			{
				return "" + lastArticle;
			}
			else if (args.NameIs("GroupListFirstArticle"))
			{
				return "" + groupListFirstArticle;
			}
			else if (args.NameIs("GroupListLastArticle"))
			{
				return "" + groupListLastArticle;
			}
			else if (args.NameIs("GroupOverviewArticleNumber"))
			{
				return "" + overviewArticleNumber;
			}
			else if (args.NameIs("GroupOverviewArticleSize"))
			{
				return "" + overviewArticleSize;
			}
			else if (args.NameIs("GroupOverviewArticleLines"))
			{
				return "" + overviewArticleLines;
			}
			else if (args.NameIs("GroupSearchArticleNumber"))
			{
				return "" + searchArticleNumber;
			}
			else
			{
				return base.ReadSetting(args);
			}
			return "";
		}

		/// <summary>
		/// Each public verb here only calls Execute with an action code. The matching case in
		/// DoAction shows the command sent; for example, 6 sends ARTICLE with articleId.
		/// </summary>
		public void Connect()
		{
			Execute(1);
		}

		public void Disconnect()
		{
			Execute(2);
		}

		public void GetArticle()
		{
			Execute(6);
		}

		public void GetBody()
		{
			Execute(8);
		}

		public void GetHead()
		{
			Execute(7);
		}

		public void GetOverview()
		{
			Execute(5);
		}

		public void GetXpatHeaders()
		{
			Execute(11);
		}

		public void ListGroups()
		{
			Execute(3);
		}

		public void ListNewGroups()
		{
			Execute(4);
		}

		public String LocalizeDate(String date)
		{
			return MailboxNameEncoder.ToLocalDate(date);
		}

		public void Post()
		{
			Execute(9);
		}

		public void Reset()
		{
			Execute(10);
		}

		/// <summary>
		/// Clearing localFile when a stream is set sends received bodies to the stream rather than
		/// to a local file.
		/// </summary>
		public void SetArticleStream(MessageStreamAdapter stream)
		{
			SetOutputStream(stream);
			if (outputStream != null)
				localFile = "";
		}

		/// <summary>
		/// Sends one command line, then reads replies until a final status arrives. A reply whose
		/// fourth character is '-', or whose code starts with 1, is followed by ReadResponseBody
		/// and checked again. A 2xx or 3xx reply returns; anything else, including an empty reply,
		/// throws error 181. For example, a 3xx reply to POST returns so that PostMessage can send
		/// the article. ConnectAndLogin passes null to check the greeting without logging a
		/// command.
		/// </summary>
		private void SendCommand(String command)
		{
			Boolean failed = false;
			// The password is replaced with asterisks in the trail; the real text is still sent.
			if (command != null)
				LogTrail(0, command.StartsWith("AUTHINFO PASS ", StringComparison.OrdinalIgnoreCase) ? "AUTHINFO PASS ********" : command);
			SendAndReceive(command, "\r\n");
			while (true)
			{
				LogTrail(1, lastReply);
				int length = lastReply.Length;
				if (!(length > 3 && lastReply[3] == '-'))
				{
					if (length > 0)
					{
						switch (lastReply[0])
						{
							case '1':
								break;
							case '2':
							case '3':
								return;
							default:
								failed = true;
								break;
						}
					}
					else
					{
						failed = true;
					}
				}
				if (failed)
					throw new EngineException(181, "NNTP protocol error. " + lastReply + ".");
				ReadResponseBody();
			}
		}

		/// <summary>
		/// Clears the list the given state fills (headers for 1, groups for 4, overviews for 5) and
		/// calls ReceiveNext until OnDataReceived sets receiveState to 0. States 2 and 6 leave the
		/// lists as they are. A dropped connection throws error 32000.
		/// </summary>
		private void ReceiveResponse(int state)
		{
			switch (state)
			{
				case 1:
					headers.Clear();
					break;
				case 4:
					groups.Clear();
					break;
				case 5:
					overviews.Clear();
					break;
			}
			receiveState = state;
			bytesReceived = 0;
			lineBuffer.Clear();
			SetWaiting(true);
			while (receiveState != 0)
			{
				if (!IsConnected())
					throw new EngineException(32000, "Connection closed.");
				ReceiveNext();
			}
			SetWaiting(false);
		}

		/// <summary>
		/// Clears every header, XPAT and raw command field plus attachedFile, and drops captured
		/// text and body. The Reset action runs only this.
		/// </summary>
		private void ResetFields()
		{
			lastHeaderName = xpatRange = xpatPattern = xpatHeader = rawCommand = attachedFile = extraHeaders = organization = references = newsgroups = subject = messageId = date = replyTo = from = "";
			articleText = null;
			bodyBuffer = null;
			bodyLineCount = 0;
		}

		/// <summary>
		/// Does nothing when already connected. SSL start mode 1, or mode 0 on a port other than
		/// 119, starts TLS before the greeting is read. Mode 2, or mode 0 on port 119, reads the
		/// greeting and then upgrades with STARTTLS. AUTHINFO USER and PASS are each sent only when
		/// non-empty. On any engine error it tries to QUIT, ignores errors from that attempt and
		/// rethrows the first error.
		/// </summary>
		private void ConnectAndLogin()
		{
			if (!IsConnected())
			{
				LogTrail(2, "Connecting to news server.");
				OpenConnection();
				try
				{
					int sslMode = GetSslStartMode();
					if (sslMode == 1 || (sslMode == 0 && GetRemotePort() != 119)) StartTls();
					SendCommand(null);
					if (sslMode == 2 || (sslMode == 0 && GetRemotePort() == 119))
					{
						SendCommand("STARTTLS");
						StartTls();
					}
					if (userName.Length > 0)
						SendCommand("AUTHINFO USER " + userName);
					if (password.Length > 0)
						SendCommand("AUTHINFO PASS " + password);
				}
				catch (EngineException)
				{
					try
					{
						Quit();
					}
					catch (EngineException)
					{
					}
					throw;
				}
			}
		}

		/// <summary>
		/// The finally block closes the connection even when QUIT fails or the server answers with
		/// an error.
		/// </summary>
		private void Quit()
		{
			if (IsConnected())
			{
				try
				{
					LogTrail(2, "Forcing disconnection from NNTP server.");
					SendCommand("QUIT");
				}
				finally
				{
					CloseConnection(false);
				}
			}
		}

		/// <summary>
		/// Requires From, Subject and a target group, preferring Newsgroups over CurrentGroup.
		/// After POST it sends the encoded and folded header block and a blank line. The body and
		/// attached file follow as one transfer whose progress total is their combined size. It
		/// ends with CRLF and the "." terminator, whose reply SendCommand checks.
		/// </summary>
		private void PostMessage()
		{
			if (from.Length == 0)
				throw new EngineException(184, "Please specify a sender (From).");
			if (subject.Length == 0)
				throw new EngineException(185, "Please specify a subject (Subject).");
			if (newsgroups.Length == 0 && currentGroup.Length == 0)
				throw new EngineException(186, "Please specify at least a newsgroup to post to (CurrentGroup or Newsgroups).");
			String targetGroups = newsgroups.Length > 0 ? newsgroups : currentGroup;
			SendCommand("POST");
			TextBuffer header = new TextBuffer();
			header.Append(codec.EncodeHeader("From: ", from, lineWidth) + "\r\n");
			header.Append(codec.EncodeHeader("Subject: ", subject, lineWidth) + "\r\n");
			header.Append(codec.FoldHeader("Newsgroups: " + targetGroups, lineWidth) + "\r\n");
			// A Content-Type with the codec charset is added only when extraHeaders has no line
			// starting with "content-type:" (case ignored). For "X-A: 1\r\nContent-Type: x" the
			// index is 8 and the CRLF before it ends at 6+2=8, so none is added. A match in the
			// middle of a line does not count.
			if (codec.GetCharset().Length > 0)
			{
				int index = extraHeaders.ToLower().IndexOf("content-type:");
				if (!(index != -1 && (index <= 0 || extraHeaders.LastIndexOf("\r\n", index) + 2 == index)))
					header.Append(codec.FoldHeader("Content-Type: text/plain; charset=" + codec.GetCharset(), lineWidth) + "\r\n");
			}
			if (replyTo.Length > 0)
				header.Append(codec.EncodeHeader("Reply-To: ", replyTo, lineWidth) + "\r\n");
			if (references.Length > 0)
				header.Append(codec.FoldHeader("References: " + references, lineWidth) + "\r\n");
			if (organization.Length > 0)
				header.Append(codec.EncodeHeader("Organization: ", organization, lineWidth) + "\r\n");
			if (extraHeaders.Length > 0)
				header.Append(extraHeaders);
			header.Append("\r\n");
			Send(header.GetText());
			long fileSize = GetAttachedSize();
			long total = fileSize;
			if (bodyBuffer != null)
				total += bodyBuffer.Length();
			// With no body and no file, no transfer events are raised.
			if (total != 0)
			{
				transferProgress[0].total = total;
				bytesSent = 0;
				OnStartTransfer(0);
				if (bodyBuffer != null)
					SendData(BufferHelper.NormalizeLineBreaks(bodyBuffer).ToArray(), 2, null);
				if (fileSize != 0)
					SendFile(attachedFile, 2, 1, false, null);
				OnEndTransfer(0);
			}
			Send(ClientContext.CrLf);
			SendCommand(".");
		}

		/// <summary>
		/// Builds "header range pattern" joined by single spaces, so empty fields leave extra
		/// spaces. Results arrive as lines in state 6.
		/// </summary>
		private void SearchXpat()
		{
			String query = String.Concat(new String[] { xpatHeader, " ", xpatRange, " ", xpatPattern });
			SendCommand("XPAT " + query);
		}

		/// <summary>
		/// Reads count, first and last from a reply of the form "211 count first last group",
		/// skipping the status token. If a field is not numeric or the command fails, currentGroup
		/// is cleared and the error is rethrown.
		/// </summary>
		private void SelectGroup()
		{
			try
			{
				SendCommand("GROUP " + currentGroup);
				FieldTokenizer fields = new FieldTokenizer(lastReply, " ");
				fields.Next();
				articleCount = long.Parse(fields.Next());
				firstArticle = long.Parse(fields.Next());
				lastArticle = long.Parse(fields.Next());
			}
			catch (FormatException)
			{
				currentGroup = "";
				throw new EngineException(181, "NNTP protocol error.");
			}
			catch (EngineException)
			{
				currentGroup = "";
				throw;
			}
		}

		/// <summary>
		/// Capture buffers exist only when bodyCaptureSize is non-zero. Otherwise GetArticleHeaders
		/// returns "" and nothing is captured.
		/// </summary>
		private void PrepareArticle()
		{
			ResetFields();
			if (bodyCaptureSize != 0)
			{
				articleText = new TextBuffer();
				bodyBuffer = new ByteBuffer();
			}
		}

		/// <summary>
		/// LIST lines give the last article before the first. For example, "misc.test 3000 1 y"
		/// gives first 1, last 3000 and posting allowed. A parse failure leaves the unparsed
		/// numbers at 0, and values above int range become -1 before AddGroup.
		/// </summary>
		private void ParseGroupLine(String line)
		{
			FieldTokenizer fields = new FieldTokenizer(line, " ");
			String name = fields.Next();
			String last = fields.Next();
			String first = fields.Next();
			Boolean canPost = ByteSegments.EqualsIgnoreCase(fields.Next(), "Y");
			int firstNumber = 0;
			int lastNumber = 0;
			try
			{
				groupListFirstArticle = long.Parse(first);
				groupListLastArticle = long.Parse(last);
			}
			catch (FormatException)
			{
			}
			firstNumber = (int) groupListFirstArticle;
			if (groupListFirstArticle > 2147483647)
				firstNumber = -1;
			lastNumber = (int) groupListLastArticle;
			if (groupListLastArticle > 2147483647)
				lastNumber = -1;
			AddGroup(name, firstNumber, lastNumber, canPost);
			groupListFirstArticle = 0;
			groupListLastArticle = 0;
		}

		/// <summary>
		/// Splits a tab-separated XOVER line in the order number, subject, from, date, message id,
		/// references, byte size and line count, decoding subject and from. Whatever follows is
		/// passed as otherHeaders. Numbers are 0 when unparsable and -1 when above int range.
		/// </summary>
		private void ParseOverviewLine(String line)
		{
			FieldTokenizer fields = new FieldTokenizer(line, "\t");
			int number = 0;
			int size = 0;
			int lines = 0;
			String numberText = fields.Next();
			String subjectText = codec.DecodeHeader(fields.Next());
			String fromText = codec.DecodeHeader(fields.Next());
			String dateText = fields.Next();
			String idText = fields.Next();
			String referencesText = fields.Next();
			String sizeText = fields.Next();
			String linesText = fields.Next();
			try
			{
				overviewArticleNumber = long.Parse(numberText);
				overviewArticleSize = long.Parse(sizeText);
				overviewArticleLines = long.Parse(linesText);
			}
			catch (FormatException)
			{
			}
			number = (int) overviewArticleNumber;
			if (overviewArticleNumber > 2147483647)
				number = -1;
			size = (int) overviewArticleSize;
			if (overviewArticleSize > 2147483647)
				size = -1;
			lines = (int) overviewArticleLines;
			if (overviewArticleLines > 2147483647)
				lines = -1;
			AddOverview(number, subjectText, fromText, dateText, idText, referencesText, size, lines, fields.Rest());
			overviewArticleNumber = 0;
			overviewArticleSize = 0;
			overviewArticleLines = 0;
		}

		/// <summary>
		/// Takes the leading article number and the text after the first space with leading spaces
		/// trimmed. For example, "42  Re: hi" gives 42 and "Re: hi". Any failure, including a
		/// missing number, is rethrown as an EngineException, which OnDataReceived reports without
		/// stopping the listing.
		/// </summary>
		private void ParseSearchLine(String line)
		{
			try
			{
				StringTokenizer tokens = new StringTokenizer(line);
				searchArticleNumber = long.Parse(tokens.NextToken());
				int number = (int) searchArticleNumber;
				if (searchArticleNumber > 2147483647)
					number = -1;
				OnGroupSearch(number, line.Substring(line.IndexOf(" ") + 1).TrimStart());
			}
			catch (Exception e)
			{
				throw new EngineException(e);
			}
			finally
			{
				searchArticleNumber = 0;
			}
		}

		/// <summary>
		/// Clears the content charset so a charset read from one article's Content-Type does not
		/// carry into the next action.
		/// </summary>
		internal void AbortSession()
		{
			BeginAction();
			codec.ClearContentCharset();
		}

		public Boolean IsIdle()
		{
			return currentAction == 0;
		}

		public void Execute(int action)
		{
			DoAction(action);
		}

		/// <summary>
		/// Action 0 only processes pending events. Any other action is refused while one runs, and
		/// every action except Connect (1) and Disconnect (2) connects and logs in first. Errors
		/// from that connect propagate directly. Errors inside the switch are reported, any pending
		/// error is thrown afterwards, and code 201 also closes the connection. currentAction is
		/// reset in every case.
		/// </summary>
		private void DoAction(int action)
		{
			if (action == 0)
			{
				DoEvents();
			}
			else if (currentAction != 0)
			{
				throw new EngineException(187, "Busy performing current action.");
			}
			else
			{
				AbortSession();
				if ((!IsConnected() && action != 1) && action != 2)
					ConnectAndLogin();
				currentAction = action;

				try
				{
					switch (action)
					{
						case 1: ConnectAndLogin();
							break;

						case 2: Quit();
							break;

						case 3: SendCommand("LIST");
							ReceiveResponse(4);
							break;

						case 4: SendCommand("NEWGROUPS " + newGroupsDate);
							ReceiveResponse(4);
							break;

						// Code page mode 1 switches the charset to ISO-2022-JP before overview or
						// body text is decoded.
						case 5: if (codec.GetCodePageMode() == 1)
								codec.SetCharset("ISO-2022-JP");
							SendCommand("XOVER " + overviewRange);
							ReceiveResponse(5);
							break;

						case 6: PrepareArticle();
							SendCommand("ARTICLE " + articleId);
							ReceiveResponse(1);
							break;

						case 7: PrepareArticle();
							SendCommand("HEAD " + articleId);
							ReceiveResponse(1);
							break;

						case 8: PrepareArticle();
							if (codec.GetCodePageMode() == 1)
								codec.SetCharset("ISO-2022-JP");
							SendCommand("BODY " + articleId);
							ReceiveResponse(2);
							break;

						case 10: ResetFields();
							break;

						case 9: PostMessage();
							break;

						case 11: SearchXpat();
							ReceiveResponse(6);
							break;

						case 13: SelectGroup();
							break;

						// An empty raw command sends nothing.
						case 12: if (rawCommand.Length > 0)
								SendCommand(rawCommand);
							break;
					}
				}
				catch (EngineException ne)
				{
					ReportException(ne);
				}
				finally
				{
					try
					{
						if (pendingError != null)
						{
							if (pendingError.GetCode() == 201)
								CloseConnection(false);

							ThrowPendingError();
						}
					}
					finally
					{
						currentAction = 0;
					}
				}
			}
		}

		public String GetNewsServer()
		{
			return GetRemoteHost();
		}

		public void SetNewsServer(String value)
		{
			try
			{
				SetRemoteHost(value);
			}
			catch (EngineException e)
			{
				throw e;
			}
		}

		public int GetNewsPort()
		{
			return GetRemotePort();
		}

		public void SetNewsPort(int value)
		{
			try
			{
				SetRemotePort(value);
			}
			catch (EngineException e)
			{
				throw e;
			}
		}

		public String GetUserName()
		{
			return userName;
		}

		public void SetUserName(String value)
		{
			userName = (value != null) ? value : "";
		}

		public String GetPassword()
		{
			return password;
		}

		public void SetPassword(String value)
		{
			password = (value != null) ? value : "";
		}

		public String GetFrom()
		{
			return from;
		}

		/// <summary>
		/// From, Subject and References pass through SanitizeValue, while most other setters only
		/// map null to "".
		/// </summary>
		public void SetFrom(String value)
		{
			from = ByteSegments.SanitizeValue(value);
		}

		public String GetReplyTo()
		{
			return replyTo;
		}

		public void SetReplyTo(String value)
		{
			replyTo = (value != null) ? value : "";
		}

		public String GetSubject()
		{
			return subject;
		}

		public void SetSubject(String value)
		{
			subject = ByteSegments.SanitizeValue(value);
		}

		public String GetNewsgroups()
		{
			return newsgroups;
		}

		public void SetNewsgroups(String value)
		{
			newsgroups = (value != null) ? value : "";
		}

		public String GetReferences()
		{
			return references;
		}

		public void SetReferences(String value)
		{
			references = ByteSegments.SanitizeValue(value);
		}

		public String GetOrganization()
		{
			return organization;
		}

		public void SetOrganization(String value)
		{
			organization = (value != null) ? value : "";
		}

		public String GetExtraHeaders()
		{
			return extraHeaders;
		}

		/// <summary>
		/// PostMessage appends this text unchanged after its own headers.
		/// </summary>
		public void SetExtraHeaders(String value)
		{
			extraHeaders = NormalizeHeaders(value);
		}

		public String GetArticleHeaders()
		{
			return (articleText == null) ? "" : articleText.GetText();
		}

		public String GetBodyText()
		{
			return (bodyBuffer != null) ? bodyBuffer.Decode() : "";
		}

		internal void SetArticleHeaders(String value)
		{
			articleText = new TextBuffer(value);
		}

		internal String GetArticleHeaderText()
		{
			return GetArticleHeaders();
		}

		internal void SetBodyBytes(byte[] value)
		{
			bodyBuffer = new ByteBuffer().SetBytes(value);
		}

		internal byte[] GetBodyBytes()
		{
			return (bodyBuffer == null) ? ClientContext.EmptyBytes : bodyBuffer.ToArray();
		}

		public void SetBodyText(String value)
		{
			if (value == null)
			{
				bodyBuffer = null;
			}
			else
			{
				// The text is encoded with the codec's current charset, and the buffer is tagged
				// with that charset.
				bodyBuffer = new ByteBuffer().Append(codec.Encode(value));
				bodyBuffer.SetCharset(codec.GetCharset());
			}
		}

		public String GetNewGroupsDate()
		{
			return newGroupsDate;
		}

		public void SetNewGroupsDate(String value)
		{
			newGroupsDate = (value != null) ? value : "";
		}

		public String GetCurrentGroup()
		{
			return currentGroup;
		}

		/// <summary>
		/// A non-empty group immediately runs the GROUP action, which fills the article counters or
		/// clears the group on failure.
		/// </summary>
		public void SetCurrentGroup(String value)
		{
			currentGroup = (value != null) ? value : "";
			if (currentGroup.Length > 0)
				DoAction(13);
		}

		public int GetFirstArticle()
		{
			if (firstArticle > 2147483647)
				return -1;
			return (int) firstArticle;
		}

		public int GetLastArticle()
		{
			if (lastArticle > 2147483647)
				return -1;
			return (int) lastArticle;
		}

		public int GetArticleCount()
		{
			if (articleCount > 2147483647)
				return -1;
			return (int) articleCount;
		}

		public String GetArticleId()
		{
			return articleId;
		}

		public void SetArticleId(String value)
		{
			if (value == null)
				value = "";
			if (!value.Equals(articleId))
				articleId = value;
		}

		public String GetOverviewRange()
		{
			return overviewRange;
		}

		public void SetOverviewRange(String value)
		{
			overviewRange = (value != null) ? value : "";
		}

		public int GetLineWidth()
		{
			return lineWidth;
		}

		public void SetLineWidth(int value)
		{
			lineWidth = (value > 0) ? value : 0;
		}

		/// <summary>
		/// Setting the command runs it at once.
		/// </summary>
		public void SetRawCommand(String value)
		{
			rawCommand = (value != null) ? value : "";
			DoAction(12);
		}

		public int GetBodyLineLimit()
		{
			return bodyLineLimit;
		}

		public void SetBodyLineLimit(int value)
		{
			bodyLineLimit = value;
		}

		public String GetXpatHeader()
		{
			return xpatHeader;
		}

		public void SetXpatHeader(String value)
		{
			xpatHeader = (value == null) ? "" : value;
		}

		public String GetXpatPattern()
		{
			return xpatPattern;
		}

		public void SetXpatPattern(String value)
		{
			xpatPattern = (value != null) ? value : "";
		}

		public String GetXpatRange()
		{
			return xpatRange;
		}

		public void SetXpatRange(String value)
		{
			xpatRange = (value != null) ? value : "";
		}

		public String GetDate()
		{
			return date;
		}

		public String GetMessageId()
		{
			return messageId;
		}

		public ObjectList GetHeaders()
		{
			return headers;
		}

		public ObjectList GetOverviews()
		{
			return overviews;
		}

		public ObjectList GetGroups()
		{
			return groups;
		}

		/// <summary>
		/// Event callbacks below forward to the sink only when one is set.
		/// </summary>
		public override void OnConnectionStatus(String connectionEvent, int statusCode, String description, String extra)
		{
			if (eventSink != null)
				eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
		}

		public override void OnConnected(int statusCode, String description)
		{
			// A non-zero status is reported as error 182.
			if (statusCode == 0)
				LogTrail(2, "Connected.");
			else
				ReportError(new EngineException(182, "Error communicating with server."));
		}

		public override void OnDisconnected(int statusCode, String description)
		{
			if (statusCode == 0)
				LogTrail(2, "Disconnected.");
			else
				ReportError(new EngineException(182, "Error communicating with server."));
		}

		/// <summary>
		/// Receives a line or partial line, with lineEnd true when the data ends a line. The CRLF
		/// is not included, so it is added back where needed. Handling depends on receiveState.
		/// </summary>
		public override void OnDataReceived(byte[] data, Boolean lineEnd)
		{
			switch (receiveState)
			{
				case 0:
					base.OnDataReceived(data, lineEnd);
					return;

				case 1:
					if (lineEnd)
					{
						// The blank line after the headers switches to body state 2 and opens the
						// local file if one is named. A lone "." ends a reply that has headers
						// only.
						if (data.Length == 0)
						{
							if (localFile.Length != 0)
							{
								try
								{
									OpenLocalFile(0);
								}
								catch (EngineException e)
								{
									ReportException(e);
									ReportError(e);
								}
							}
							lineStart = true;
							receiveState = 2;
						}
						else if (data.Length == 1 && data[0] == 46)
						{
							receiveState = 0;
						}
						else
						{
							// Continuation lines parse with an empty name, so lastHeaderName
							// decides which field they extend.
							String line = ByteSegments.Latin1String(data);
							String name = HeaderBlock.ParseName(line);
							String value = HeaderBlock.ParseValue(line);
							AddHeader(name, value);
							if (name.Length > 0)
								lastHeaderName = name;
							if (articleText != null)
							{
								if (name.Length > 0)
									articleText.Append(name).Append(":");
								articleText.Append(" ").Append(value).Append("\r\n");
							}
							// Content-Type sets the charset used to decode the body and tags
							// bodyBuffer with it.
							if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "Content-Type"))
							{
								codec.ReadContentCharset(value);
								if (bodyBuffer != null)
									bodyBuffer.SetCharset(codec.GetContentCharset());
							}
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "Subject") || ByteSegments.EqualsIgnoreCase(lastHeaderName, "From") || ByteSegments.EqualsIgnoreCase(lastHeaderName, "Reply-To"))
							{
								value = codec.DecodeHeader(value);
							}
							// Values are appended, so a folded header's continuation lines extend
							// the same field.
							if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "from"))
								from += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "reply-to"))
								replyTo += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "newsgroups"))
								newsgroups += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "references"))
								references += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "organization"))
								organization += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "subject"))
								subject += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "message-id"))
								messageId += value;
							else if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "date"))
								date += value;
						}
					}
					return;

				case 2:
				case 3:
					// The first body data raises the start of the transfer and moves to state 3.
					// An empty first chunk is dropped.
					if (receiveState == 2)
					{
						OnStartTransfer(1);
						receiveState = 3;
						lineStart = true;
						bodyLineCount = 0;
						if (data.Length == 0)
							return;
					}
					// At a line start, "." alone ends the body and the transfer. A leading dot on
					// any other line is removed, so "..x" becomes ".x".
					if (lineStart && data.Length > 0 && data[0] == 46)
					{
						if (data.Length == 1)
						{
							CloseOutput();
							OnEndTransfer(1);
							receiveState = 0;
							return;
						}
						data = ByteSegments.SubArray(data, 1, data.Length - 1);
					}
					lineStart = lineEnd;
					try
					{
						// Output write failures are reported, and reading continues.
						WriteOutput(data, lineEnd ? ClientContext.CrLf : ClientContext.EmptyBytes);
					}
					catch (EngineException e)
					{
						ReportException(e);
						ReportError(e);
					}
					if (lineEnd)
						bodyLineCount++;
					if (bodyBuffer != null && !(bodyLineLimit != 0 && bodyLineCount > bodyLineLimit))
					{
						bodyBuffer.Append(data);
						if (lineEnd)
							bodyBuffer.Append(ClientContext.CrLf);
					}
					// The 2 accounts for the CRLF removed from each line.
					bytesReceived += data.Length + (lineEnd ? 2 : 0);
					RaiseTransfer(1, bytesReceived, data, lineEnd);
					return;

				default:
					lineBuffer.Append(data);
					// An empty line or a lone "." ends a list.
					if (lineBuffer.Length() == 0 || (lineBuffer.Length() == 1 && lineBuffer.GetBuffer()[0] == 46))
					{
						receiveState = 0;
					}
					else if (lineEnd)
					{
						// A bad line is reported through ReportError and the rest of the list is
						// still read.
						try
						{
							switch (receiveState)
							{
								case 4:
									ParseGroupLine(lineBuffer.ToLatin1String());
									break;
								case 5:
									ParseOverviewLine(lineBuffer.ToLatin1String());
									break;
								case 6:
									ParseSearchLine(lineBuffer.ToLatin1String());
									break;
							}
						}
						catch (EngineException e)
						{
							ReportError(e);
						}
						lineBuffer.Clear();
					}
					return;
			}
		}

		public override void OnStartTransfer(int direction)
		{
			if (eventSink != null)
				eventSink.FireStartTransfer(direction);
		}

		public override void OnEndTransfer(int direction)
		{
			if (eventSink != null)
				eventSink.FireEndTransfer(direction);
		}

		public void RaiseTransfer(int direction, int bytes, byte[] data, Boolean lineEnd)
		{
			if (eventSink != null)
				eventSink.FireTransfer(direction, bytes, transferProgress[direction].Percent(bytes), data, lineEnd);
		}

		public override void HandleTransfer(int direction, long bytes, byte[] data)
		{
			if (eventSink != null)
				eventSink.FireTransfer(direction, bytes, transferProgress[direction].Percent(bytes), data, false);
		}

		public override void FireError(int code, String description)
		{
			if (eventSink != null)
				eventSink.FireError(code, description);
		}

		/// <summary>
		/// An empty name marks a continuation, whose value is appended to the last stored header
		/// while the list is within headerLimit. Named headers are stored while under the limit. A
		/// limit of 0 stores nothing and -1 stores all. The header event fires for every line.
		/// </summary>
		public virtual void AddHeader(String name, String value)
		{
			if (name.Length == 0 && headerLimit != 0 && !(headerLimit != -1 && headers.Size() > headerLimit))
			{
				((HeaderValue) headers.Last()).AppendValue(value);
			}
			else if (headerLimit == -1 || headers.Size() < headerLimit)
			{
				headers.Append(new HeaderValue(name, value));
			}
			if (eventSink != null)
				eventSink.FireHeader(name, value);
		}

		/// <summary>
		/// Stored only while under groupInfoLimit, or always when it is -1. The event fires for
		/// every group.
		/// </summary>
		public virtual void AddGroup(String name, int firstNumber, int lastNumber, Boolean canPost)
		{
			if (groupInfoLimit == -1 || groups.Size() < groupInfoLimit)
				groups.Append(new ServerInfo(name, firstNumber, lastNumber, canPost));
			if (eventSink != null)
				eventSink.FireGroupList(name, firstNumber, lastNumber, canPost);
		}

		/// <summary>
		/// Stored only while under articleInfoLimit, or always when it is -1. The event fires for
		/// every entry.
		/// </summary>
		public virtual void AddOverview(int number, String subjectText, String fromText, String dateText, String idText, String referencesText, int size, int lines, String otherHeaders)
		{
			if (articleInfoLimit == -1 || overviews.Size() < articleInfoLimit)
				overviews.Append(new OverviewEntry(number, subjectText, fromText, dateText, idText, referencesText, size, lines, otherHeaders));
			if (eventSink != null)
				eventSink.FireGroupOverview(number, subjectText, fromText, dateText, idText, referencesText, size, lines, otherHeaders);
		}

		public virtual void OnGroupSearch(int number, String header)
		{
			if (eventSink != null)
				eventSink.FireGroupSearch(number, header);
		}

		/// <summary>
		/// Direction is 0 for sent commands, 1 for replies and 2 for status text, as used in this
		/// class.
		/// </summary>
		public override void LogTrail(int direction, String message)
		{
			if (eventSink != null)
				eventSink.FirePITrail(direction, message);
		}
	}
}
