using System;
using System.Net.Mime;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace App.Exceptions
{
	/// <summary>
	/// Client that retrieves mail from a POP3 server.
	/// </summary>
	internal class Pop3Client : IAuthSettings
	{
		private System.Int64 bytesReceived;

		private string apopTimestamp = "";
		private int currentAction = 0;
		private int receiveState = 0;
		private int messageCount = 0;
		private long mailboxSize = 0;
		private int messageNumber = 1;
		private int topLineCount = 0;
		private bool includeHeaders = false;
		private string customCommand = "";
		private string userName = "";
		private string password = "";
		private string authorizationIdentity = "";
		private bool autoDecodeHeaders = true;
		private string lastHeaderName = "";
		private ObjectList headers = new ObjectList();
		private ByteBuffer messageBody = null;
		private int messageSize = 0;
		private string messageUid = null;
		private bool lineComplete = false;
		private bool getMessageSize = false;
		private int maxHeaders = -1;
		private ObjectList recipients = new ObjectList();
		private int lastHeaderIndex = -1;
		private string lastOriginalValue = "";
		private string messageSubject = "";
		private string messageFrom = "";
		private string messageDate = "";
		private string messageCc = "";
		private string messageReplyTo = "";
		private string messageTo = "";
		private string charset = "";
		private bool allowTerminationOctetInBody = false;
		private IEventRaiser eventSink = null;
		private bool populateMessageText = true;

		protected internal static byte[] PlusOkBytes = ByteSegments.Latin1Bytes("+");

		protected internal static byte[] StlsBytes = ByteSegments.Latin1Bytes("STLS\x000D\x000A");

		public Pop3Client(object pop, object ps) : base(pop, ps)
		{
			if ((pop is IEventRaiser))
			{
				eventSink = ((IEventRaiser)pop);
			}
			SetLineEnd(ClientContext.CrLf);
			try
			{
				// 262144 bytes is 256 KiB. Errors from these setters are ignored, so construction
				// always succeeds with defaultPort 110.
				SetLineLimit(262144);
				SetRemotePort(110);
			}
			catch (EngineException)
			{
			}
			defaultPort = 110;
		}

		public override void SetEventSink(object pop)
		{
			if ((pop is IEventRaiser))
			{
				eventSink = ((IEventRaiser)pop);
			}
			base.SetEventSink(pop);
		}

		public override void SetAuthMechanism(int state)
		{
			// Mechanism 6 is the GSSAPI branch in PerformAction; the flag is set before delegating
			// to the base class.
			if ((state == 6))
			{
				kerberosAuth = true;
			}
			base.SetAuthMechanism(state);
		}

		protected internal override string ReadSetting(CommandArgs option)
		{
			// attempt to find a match among the list of properties		
			if (option.NameIs("MaxHeaders"))
			{
				if (option.IsQuery())
				{
					return "" + maxHeaders;
				}
				else
				{
					maxHeaders = option.GetInt();
				}
			}
			else if (option.NameIs("IncludeHeaders"))
			{
				if (option.IsQuery())
				{
					return "" + includeHeaders;
				}
				else
				{
					includeHeaders = option.GetBool();
				}
			}
			else if (option.NameIs("GetMessageSize"))
			{
				if (option.IsQuery())
				{
					return "" + getMessageSize;
				}
				else
				{
					getMessageSize = option.GetBool();
				}
			}
			else if (option.NameIs("AuthorizationIdentity"))
			{
				if (option.IsQuery())
				{
					return "" + authorizationIdentity;
				}
				else
				{
					authorizationIdentity = option.GetValue();
				}
			}
			else if (option.NameIs("AutoDecodeHeaders"))
			{
				if (option.IsQuery())
				{
					return "" + GetAutoDecode();
				}
				else
				{
					SetAutoDecode(option.GetBool());
				}
			}
			else if (option.NameIs("PopulateMessageText"))
			{
				if (option.IsQuery())
				{
					return "" + populateMessageText;
				}
				else
				{
					populateMessageText = option.GetBool();
				}
			}
			else if (option.NameIs("charset") || option.NameIs("encoding"))
			{
				// The charset is kept here and also passed to the base class; PrepareSession
				// applies it at the start of each action.
				if (!option.IsQuery()) { charset = option.GetRawValue(); }
				return base.ReadSetting(option);
			}
			else if (option.NameIs("AllowTerminationOctetInBody"))
			{
				if (option.IsQuery())
				{
					return "" + allowTerminationOctetInBody;
				}
				else
				{
					allowTerminationOctetInBody = option.GetBool();
				}
			}
			else
			{
				return base.ReadSetting(option);
			}
			return "";
		}

		/// <summary>
		///   Connects and authenticates to a POP mail server.
		/// </summary>
		/// <remarks>
		///   Connects to the POP server if no connection is open yet and
		///   authenticates with the configured user name and password.
		/// </remarks>
		public void BeginLogin() { StartAction(1); }

		/// <summary>
		///   Deletes the current message.
		/// </summary>
		/// <remarks>
		///   Marks the message specified by the message number as deleted and
		///   refreshes the mailbox statistics.
		/// </remarks>
		public void BeginDelete() { StartAction(4); }

		/// <summary>
		///   Disconnects from the server.
		/// </summary>
		/// <remarks>
		///   Sends QUIT and closes the connection to the server.
		/// </remarks>
		public void BeginQuit() { StartAction(2); }

		/// <summary>
		///   Resets the session.
		/// </summary>
		/// <remarks>
		///   Sends RSET to the server and clears the charset.
		/// </remarks>
		public void BeginReset() { StartAction(5); charset = ""; }

		/// <summary>
		///   Resets the receive state.
		/// </summary>
		public override void OnConnectionClosed()
		{
			// Runs under the lock so a pending WaitForCompletion loop sees state 0 and exits.
			lock(syncRoot)
			{
				base.OnConnectionClosed();
				receiveState = 0;
			}
		}

		/// <summary>
		///   Retrieves the current message.
		/// </summary>
		/// <remarks>
		///   Retrieves the message specified by the message number. If GetMessageSize
		///   is set, the size of the message is requested first.
		/// </remarks>
		public void BeginRetrieve()
		{
			// The size must be fetched before StartAction. GetMessageSize runs its own action and
			// would fail the busy check once action 3 is active. The total is 0 when
			// GetMessageSize is false.
			transferProgress[1].total = getMessageSize ? GetMessageSize() : 0;
			StartAction(3);
		}

		/// <summary>
		///   Retrieves the current message header.
		/// </summary>
		/// <remarks>
		///   Returns the header of the message that is specified by the message number.
		/// </remarks>
		public void BeginRetrieveTop() 
		{ 
			// -1 is restored in finally, so the caller's line count survives even if the action
			// throws.
			int iSaveMaxLines = topLineCount;
			topLineCount = -1; 
			try { StartAction(3); }
			finally { topLineCount = iSaveMaxLines; }
		}

		/// <summary>
		///   Retrieves the scan listing of all messages.
		/// </summary>
		public void BeginList() { StartAction(7); }

		/// <summary>
		///   Retrieves the unique-id listing of all messages.
		/// </summary>
		public void BeginUidl() { StartAction(8); }

		public string LocalizeDate(string date)
		{ return MailboxNameEncoder.ToLocalDate(date); }

		/// <summary>
		///   Performs the specified action.
		/// </summary>
		public void SetMessageStream(MessageStreamAdapter action){ SetOutputStream(action); if (outputStream!=null) localFile=""; }

		private void SendCommand(string command)
		{
			// A null command skips logging; ReadGreeting uses it to read the greeting.
			if (command != null)
			{
				string trail = command;
				// Only the PASS and AUTH PLAIN arguments are masked in the trail; every other
				// command is logged as sent.
				if (trail.StartsWith("PASS "))
				{
					trail = "PASS ********";
				}
				else if (trail.StartsWith("AUTH PLAIN "))
				{
					trail = "AUTH PLAIN ********";
				}
				lock(syncRoot)
				{
					LogTrail(0, trail);
				}
			}
			SendAndReceive(command, "\r\n");
			lock(syncRoot)
			{
				LogTrail(1, base.lastReply);
			}
			// Any reply not starting with "+" raises error 171. Both "+OK" and the "+ "
			// continuation pass, which the SASL exchanges depend on.
			if (!base.lastReply.StartsWith("+"))
			{
				throw new EngineException(171, "POP protocol error. " + base.lastReply + ".");
			}
		}

		/// <summary>
		/// A CR or LF would split the value into extra protocol lines. Only the user name and
		/// password are checked, and their setters turn null into "".
		/// </summary>
		private static void CheckCommandArgument(string value)
		{
			if (value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0)
			{
				throw new EngineException(171, "Line breaks are not allowed in command arguments.");
			}
		}

		private void ApplyHeaderFields()
		{
			int i;
			HeaderValue sb;

			// If a header appears more than once, the last one wins.
			for(i = 0; i < headers.Size(); i++)
			{
				sb = (HeaderValue)headers.ElementAt(i);
				if (sb.HasName("subject"))
				{
					messageSubject = sb.GetValue();
				}
				else if (sb.HasName("from"))
				{
					messageFrom = sb.GetValue();
				}
				else if (sb.HasName("date"))
				{
					messageDate = sb.GetValue();
				}
				else if (sb.HasName("cc"))
				{
					messageCc = sb.GetValue();
				}
				else if (sb.HasName("reply-to"))
				{
					messageReplyTo = sb.GetValue();
				}
				else if (sb.HasName("to"))
				{
					messageTo = sb.GetValue();
				}
			}
		}

		private void ClearMessageState()
		{
			// A fresh buffer is assigned so the retrieval fills it; a null body would skip
			// appending.
			messageTo = messageReplyTo = messageCc = messageDate = messageFrom = messageSubject = lastHeaderName = "";
			headers.Clear();
			messageBody = new ByteBuffer();
		}

		/// <summary>
		/// The lock is held while lines are pumped until receiveState returns to 0. That happens on
		/// the terminating line, on a failed LIST or UIDL parse, or when the connection closes.
		/// </summary>
		private void WaitForCompletion()
		{
			lock(syncRoot)
			{
				SetWaiting(true);
				while(receiveState != 0)
				{
					ReceiveNext();
				}
			}

			SetWaiting(false);
		}

		private void ReadStat()
		{
			SendCommand("STAT");
			
			// The reply has the form "+OK count size". For example, "+OK 3 1200" gives a count of
			// 3 and a size of 1200.
			int pos = base.lastReply.IndexOf(' ', 5);
			string num = ByteSegments.Slice(base.lastReply, 4, pos);

			messageCount = System.Int32.Parse(num);

			num = ByteSegments.Slice(base.lastReply, pos + 1);

			mailboxSize = System.Int64.Parse(num);
		}

		internal void PrepareSession()
		{
			base.BeginAction();
			codec.ClearContentCharset();
			codec.SetCharset(charset);
		}

		/// <summary>
		/// Whether the class is ready for another action.
		/// </summary>
		/// <remarks>
		/// Whether the class is ready for another action.
		/// </remarks>
		public bool IsIdle() { return (currentAction == 0 ? true : false); }

		public void StartAction(int action) { PerformAction(action); }

		private void PerformAction(int action)
		{
			string response;
			byte[] bytes;
			PlainAuth sasl;
			DigestAuth digest;
			string challenge;
			string host, uri;

			if (action == 0) 
			{ 
				Interrupt(); 
				return; 
			}

			lock(syncRoot)
			{
				// The check and the assignment share one lock, so only one action runs at a time
				// and a second caller gets error 174. Action 0 interrupts instead and skips this
				// check.
				if (currentAction != 0)
				{
					throw new EngineException(174, "Busy performing current action.");
				}
				
				PrepareSession();

				currentAction = action;
			}

			try
			{
				switch(action)
				{
					case 1: // login

						if (!base.IsConnected())
						{
							ConnectToServer();
						}

						switch(authMechanism)
						{
							case 0: // user/passwd
								CheckCommandArgument(userName);
								CheckCommandArgument(password);
								SendCommand("USER " + userName);
								SendCommand("PASS " + password);
								break;

							case 1: // cram md5
								SendCommand("AUTH CRAM-MD5");
								// The challenge is the text after the first space of the "+ "
								// continuation reply.
								response = ByteSegments.Slice(base.lastReply, base.lastReply.IndexOf(" ") + 1);
								bytes = CramMd5Response(ByteSegments.Latin1Bytes(response), userName, password);
								SendCommand(ByteSegments.Latin1String(bytes));
								break;
                            case 2: // ntlm
                                SendCommand("AUTH NTLM");
                                SendCommand(GetSaslToken("NTLM", userName, password, GetRemoteHost(), ""));
                                SendCommand(GetSaslToken("NTLM", userName, password, GetRemoteHost(), ByteSegments.Slice(base.lastReply, base.lastReply.IndexOf(" ") + 1)));
								break;
							case 3: // apop
								CheckCommandArgument(userName);
								SendCommand("APOP " + userName + " " + ComputeApopDigest());
								break;
							case 4: // plain
								sasl = new PlainAuth();
								sasl.SetVariant(1);
								SendCommand("AUTH PLAIN " + sasl.BuildCredential(userName, password, authorizationIdentity));
								break;
							case 5: // digest
								digest = new DigestAuth();
								digest.SetVariant(1);
								digest.SetUri("pop/" + GetMailServer());
								SendCommand("AUTH DIGEST-MD5");
								digest.ParseChallenge(ByteSegments.Slice(base.lastReply, base.lastReply.IndexOf(" ") + 1));
								challenge = digest.BuildCredential(userName, password, authorizationIdentity);
								// Line breaks are removed so the credential goes as one command
								// line. The empty line after it is sent as the next response.
								SendCommand(challenge.Replace("\x000D\x000A", ""));
								SendCommand("");
								break;
							case 6: // kerberos
                                host = GetServicePrincipal();
                                // When no service principal is set, "POP3/" plus the remote host
                                // is used.
                                if (host == null || host.Length == 0) host = "POP3/" + GetRemoteHost();
								SendCommand("AUTH GSSAPI");
                                SendCommand(GetSaslToken("Kerberos", userName, password, host, ""));
								SendCommand(KerberosResponse(ByteSegments.Slice(base.lastReply, base.lastReply.IndexOf(" ") + 1), userName));
								break;
						}
						ReadStat();
						break;

					case 2: // quit

						if (base.IsConnected())
						{
							try
							{
								lock(syncRoot)
								{
									LogTrail(2, "Forcing disconnection from POP server.");
								}

								SendCommand("QUIT");
							}
							finally
							{
								CloseConnection(false);
							}
						}
						break;

					case 5: // reset
						SendCommand("RSET");
						break;

					case 4: // delete
						SendCommand("DELE " + messageNumber);
						ReadStat();
						break;

					case 3: // retrieve
                        recipients.Clear();
						lock(syncRoot)
						{
							ClearMessageState();
							// -1 can come only from BeginRetrieveTop, because SetTopLineCount
							// clamps negatives to 0. -1 sends TOP n 0 (headers only), 0 sends
							// RETR, and any positive value sends TOP with that many body lines.
							switch (topLineCount)
							{
								case -1:
									uri = "TOP " + messageNumber + " 0"; break;
								case 0:
									uri = "RETR " + messageNumber; break;
								default:
									uri = "TOP " + messageNumber + " " + topLineCount; break;
							}
						}

						SendCommand(uri);
						// The state is set after SendCommand has consumed the positive reply, so
						// every line that follows is message data.
						receiveState = 1;
						bytesReceived = 0;
						if (includeHeaders)
						{
							// When headers are included, the output is opened before any data
							// arrives so the header lines reach it too. A failure to open is
							// reported and the retrieval continues.
							if (localFile.Length > 0)
							{
								try
								{
									OpenLocalFile(0);
								}
								catch (EngineException ex)
								{
									ReportException(ex);
									ReportError(ex);
								}
							}
							OnStartTransfer(1);
						}
						this.WaitForCompletion();
                        ApplyHeaderFields();
						break;

					case 7: // list
						SendCommand("LIST");
                        receiveState = 3;
						this.WaitForCompletion();
						break;

					case 8: // uidl
						SendCommand("UIDL");
                        receiveState = 4;
						this.WaitForCompletion();
						break;

					case 9: // stat
						ReadStat();
						break;

					case 10: // size of the current message
						SendCommand("LIST " + messageNumber);
						break;

					case 11: // unique id of the current message
						SendCommand("UIDL " + messageNumber);
						break;

					case 6: // custom
						if (customCommand.Length > 0) 
						{ 
							SendCommand(customCommand); 
						}
						break;
				}
			}
			finally
			{
				// currentAction is reset and EndAction runs even when the pending error is
				// rethrown, so a failed action never leaves the client busy. On error 201 the
				// socket is closed before rethrowing.
				lock(syncRoot)
				{
					try
					{
						if (pendingError != null)
						{
							if (pendingError.GetCode() == 201) // ESecureClosedByRemote
							{
								try { CloseSocket(false, true); }
								catch (EngineException) { }
							}

							ThrowPendingError();
						}
					}
					finally
					{
						currentAction = 0;

						EndAction();
					}
				}
			}
		}

		/// <summary>
		/// 3 matches neither TLS branch in ConnectToServer, so the next connection stays plain.
		/// </summary>
		internal override void ResetMode() 
		{
			sslStartMode = 3; 
		}

		private void ConnectToServer()
		{
			bool secure = false;

			messageCount = 0;
			mailboxSize = 0;
			// null, not "", so an APOP login fails unless this connection's greeting carried a
			// timestamp.
			apopTimestamp = null;

			LogTrail(2, "Connecting to mail server.");
			
			OpenConnection();
			
			// This also clears any message state cached from an earlier connection.
			SetMessageNumber(1);
			
			int sslMode = base.GetSslStartMode();
			// Mode 2, or mode 0 on port 110, reads the plain greeting, sends STLS, then starts
			// TLS; the greeting is not read again. Mode 1, or mode 0 on another port, starts TLS
			// at once and reads the greeting over it. Any other mode stays plain.
			if (sslMode == 2 || (sslMode == 0 && base.GetRemotePort() == 110))
			{
				ReadGreeting();
				secure = true;
				SendCommand("STLS");
				StartTls();
			}
			else if (sslMode == 0 || sslMode == 1)
			{
				StartTls();
			}

			if (!secure) { ReadGreeting(); }
		}

		private void ReadGreeting()
		{
			SendCommand(null);
			int epos = base.lastReply.IndexOf("<");
			if (epos > -1)
			{
				// The timestamp runs from "<" to the end of the reply. For example, "+OK ready
				// <1.2@host>" gives "<1.2@host>".
				apopTimestamp = ByteSegments.Slice(base.lastReply, epos);
			}
		}

		private string ComputeApopDigest()
		{
			if (apopTimestamp == null)
			{
				throw new EngineException(10000, "APOP timestamp not found.");
			}
			return ByteSegments.EncodeText(8, ByteSegments.EncodeText(6, apopTimestamp + password));
		}

		/// <summary>
		///  Whether header values are decoded.
		/// </summary>
		/// <remarks>
		///  If set to True, encoded header values are decoded as each message
		///  header is received.
		/// </remarks>
		public void SetAutoDecode(bool value) { autoDecodeHeaders = value; }
		public bool GetAutoDecode() { return autoDecodeHeaders; }

		/// <summary>
		///  The recipients collected from the To and Cc headers.
		/// </summary>
		/// <remarks>
		///  The recipients collected from the To and Cc headers.
		/// </remarks>
		public ObjectList GetRecipients() { return recipients; }

		/// <summary>
		/// Returns the server's host name.
		/// </summary>
		/// <remarks>
		/// Returns the server's host name.
		/// </remarks>
		public string GetMailServer() { return GetRemoteHost(); }
		public void SetMailServer(string value) { SetRemoteHost(value); }

		/// <summary>
		///   The port number.
		/// </summary>
		/// <remarks>
		///   The port number used in connecting to POP servers.
		///   The default value is 110, which is the well-known port used for POP.
		/// </remarks>
		public int GetMailPort() { return base.GetRemotePort(); }
		public void SetMailPort(int value) { SetRemotePort(value); }

		/// <summary>
		///  The user ID in the POP connection.
		/// </summary>
		/// <remarks>
		///  The User ID that is used to authenticate to the POP server.
		/// </remarks>
		public string GetUserName() { return userName; }
		public void SetUserName(string value) { userName = (value != null ? value : ""); }

		/// <summary>
		///  The password in the POP connection.
		/// </summary>
		/// <remarks>
		///  The Password that is used to authenticate to the POP server.
		/// </remarks>
		public string GetPassword() { return password; }
		public void SetPassword(string value) { password = (value != null ? value : ""); }

		/// <summary>
		///  The unique identifier of the current message.
		/// </summary>
		/// <remarks>
		///  The unique identifier of the current message, as returned by UIDL.
		/// </remarks>
		public string GetMessageUid()
		{
			if (!base.IsConnected())
			{
				return "";
			}

			if (messageUid == null)
			{
				try
				{
					PerformAction(11);
					// The UID is the text after the second space. For example, "+OK 2 abc" gives
					// "abc". A null messageUid means it has not been fetched for this message
					// number.
					messageUid = ByteSegments.Slice(base.lastReply, base.lastReply.IndexOf(' ', 4) + 1);
				}
				catch (System.Exception e)
				{
					ReportError(new EngineException(e));
					return "";
				}
			}

			return messageUid;
		}

		/// <summary>
		///  The number of messages in the mailbox.
		/// </summary>
		/// <remarks>
		///  The number of messages in the mailbox.
		/// </remarks>
		public int GetMessageCount()
		{
			return messageCount;
		}

		/// <summary>
		///  The size of the mailbox.
		/// </summary>
		/// <remarks>
		///  Size of the mailbox in octets.
		/// </remarks>
		public long GetTotalSize()
		{
			// Every call sends STAT. On failure the error is reported and the last known size is
			// returned.
			try
			{
				PerformAction(9);
			}
			catch (System.Exception e)
			{
				ReportError(new EngineException(e));
			}

			return mailboxSize;
		}

		/// <summary>
		///   The message to process.
		/// </summary>
		/// <remarks>
		///   This property determines which message will be processed by the actions
		///   that require a message number.
		/// </remarks>
		public int GetMessageNumber() { return messageNumber; }
		public void SetMessageNumber(int value)
		{
			lock(syncRoot)
			{
				// Message numbers start at 1. Changing the number drops the cached headers, body,
				// size and UID of the previous message.
				messageNumber = value < 1 ? 1 : value;
				headers.Clear();
				messageBody = null;
				messageSize = 0;
				messageUid = null;
			}
		}

		/// <summary>
		///  The size of the current message.
		/// </summary>
		/// <remarks>
		///  The size of the current message, taken from its scan listing.
		/// </remarks>
		public int GetMessageSize()
		{
			if (!base.IsConnected())
			{
				return 0;
			}

			if (messageSize == 0)
			{
				try
				{
					PerformAction(10);
					// A size of 0 means not fetched yet, so a message whose listed size is 0 is
					// queried again on every call.
					messageSize = System.Int32.Parse(ByteSegments.Slice(base.lastReply, base.lastReply.IndexOf(' ', 4) + 1));
				}
				catch (System.Exception e)
				{
					ReportError(new EngineException(e));
				}
			}

			return messageSize;
		}

		/// <summary>
		///   Maximum number of lines to transfer.
		/// </summary>
		/// <remarks>
		///   Setting this property to a value greater than 0 will cause the class
		///   to retrieve only the specified number of lines from the beginning
		///   of a message.
		/// </remarks>
		public int GetTopLineCount() { return topLineCount; }
		public void SetTopLineCount(int value) { topLineCount = (value > 0 ? value : 0); }

		/// <summary>
		///   Whether header lines are included in the received message data.
		/// </summary>
		/// <remarks>
		///   If set to True, header lines are passed on as message data while
		///   a message is retrieved.
		/// </remarks>
		public bool GetIncludeHeaders() { return includeHeaders; }
		public void SetIncludeHeaders(bool value) { includeHeaders = value; }

		/// <summary>
		///   Sends a custom command to the mail server.
		/// </summary>
		/// <remarks>
		///   The command is sent to the mail server as soon as it is set.
		/// </remarks>
		public void SetCustomCommand(string value) { customCommand = (value != null ? value : ""); PerformAction(6); }

		/// <summary>
		/// This property represents the Headers that have been received in the last message.
		/// </summary>
		/// <remarks>
		/// This property represents the Headers that have been received in the last message.
		/// </remarks>
		public ObjectList GetMessageHeaders()
		{
			lock(syncRoot)
			{
				return headers;
			}
		}

		/// <summary>
		///   The text of the last message.
		/// </summary>
		/// <remarks>
		///   The text of the last message.
		/// </remarks>
		public string GetMessageBody()
		{
			lock(syncRoot)
			{
				if (messageBody == null)
				{
					return "";
				}

				// If decoding with the message charset fails, the raw bytes are returned as
				// Latin-1.
				try
				{
					return messageBody.Decode();
				}
				catch (EngineException)
				{
					return messageBody.ToLatin1String();
				}
			}
		}

		/// <summary>
		///  This property contains all of the headers concatenated together.
		/// </summary>
		/// <remarks>
		///  This property contains all of the headers concatenated together.
		/// </remarks>
		public string GetHeadersText()
		{
			string headersText = "";

			// A header with an empty name is written as " value" with no name and colon.
			for (int i = 0; i < headers.Size(); i++)
			{
				if (((HeaderValue) headers.ItemAt(i)).GetName().Length > 0) headersText += ((HeaderValue) headers.ItemAt(i)).GetName() + ":";
				headersText += " " + ((HeaderValue) headers.ItemAt(i)).GetValue() + "\x000D\x000A";
			}

			return headersText;
		}

		public void ParseHeaderBlock(string value) { HeaderBlock.ParseHeaders(headers, value); }

		internal void AppendBody(byte[] data)
		{
			if (messageBody == null) 
			{ 
				messageBody = new ByteBuffer(); 
			}

			messageBody.SetBytes(data);
		}

		public byte[] GetBodyBytes() { return messageBody == null ? ClientContext.EmptyBytes : messageBody.ToArray(); }

		/// <summary>
		///   This property contains the subject of the last message.
		/// </summary>
		/// <remarks>
		///   This property contains the subject of the last message.
		/// </remarks>
		public string GetSubject() { return messageSubject; }

		/// <summary>
		///   This property contains the from of the last message.
		/// </summary>
		/// <remarks>
		///   This property contains the from of the last message.
		/// </remarks>
		public string GetFrom() { return messageFrom; }

		/// <summary>
		///   This property contains the date of the last message.
		/// </summary>
		/// <remarks>
		///   This property contains the date of the last message.
		/// </remarks>
		public string GetDate() { return messageDate; }

		/// <summary>
		///   This property contains the cc of the last message.
		/// </summary>
		/// <remarks>
		///   This property contains the cc of the last message.
		/// </remarks>
		public string GetCc() { return messageCc; }

		/// <summary>
		///   This property contains the reply to of the last message.
		/// </summary>
		/// <remarks>
		///   This property contains the reply to of the last message.
		/// </remarks>
		public string GetReplyTo() { return messageReplyTo; }

		/// <summary>
		///   This property contains the to of the last message.
		/// </summary>
		/// <remarks>
		///   This property contains the to of the last message.
		/// </remarks>
		public string GetTo() { return messageTo; }

		/// <summary>
		///   Fired when the connection with the server is established or broken.
		/// </summary>
		/// <remarks>
		///   The ConnectionStatus event is fired when the component successfully
		///   connects to the mail server, or when the connection is broken.
		/// </remarks>
		public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
		{
			if (eventSink != null)
			{
				eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		/// <summary>
		/// Fired immediately after a connection completes (or fails).
		/// </summary>
		/// <remarks>
		/// StatusCode indicates the success (or failure) of the connection attempt.
		/// </remarks>
		public override void OnConnected(int statusCode, string description)
		{
			if (statusCode == 0)
			{
				LogTrail(2, "Connected.");
			}
			else
			{
				ReportError(new EngineException(172, "Error communicating with server."));
			}
		}

		/// <summary>
		/// Fired immediately after a connection terminates.
		/// </summary>
		/// <remarks>
		/// StatusCode indicates if the client is being notified of a normal or
		/// abnormal disconnection.
		/// </remarks>
		public override void OnDisconnected(int statusCode, string description)
		{
			if (statusCode == 0)
			{
				LogTrail(2, "Disconnected.");
			}
			else
			{
				ReportError(new EngineException(172, "Error communicating with server."));
			}
		}

		/// <summary>
		/// When headers are not included, the output file is opened here, at the start of the body.
		/// lastHeaderIndex is reset so body lines never touch stored headers.
		/// </summary>
		private void BeginBody()
		{
			if (!includeHeaders)
			{
				if (localFile.Length > 0)
				{
					try
					{
						OpenLocalFile(0);
					}
					catch (EngineException ex)
					{
						ReportException(ex);
						ReportError(ex);
					}
				}
			}
			lineComplete = true;
			receiveState = 2;
			if (!includeHeaders) OnStartTransfer(1);
			lastHeaderIndex = -1;
			lastOriginalValue = "";
		}

		/// <summary>
		///   Processes each line of data received from the server.
		/// </summary>
		/// <remarks>
		///   Header lines are parsed into header values, body lines are passed on
		///   as transfer data, and listing lines are reported as message list entries.
		/// </remarks>
		public override void OnDataReceived(byte[] data, bool lineEnd)
		{
			string cmd;

			// A lone "." while headers are still being read means the message had no blank line
			// after its headers. Switching to the body state first lets case 2 below treat this
			// same line as the terminator.
			if (receiveState == 1 && lineEnd && data.Length == 1 && data[0] == '.')
			{
				BeginBody(); 
			}

			switch (receiveState)
			{
				case 0:
					// discard the data. 
					base.OnDataReceived(data, lineEnd);
					break;

				case 1: // gathering or getting headers.

					if (includeHeaders)
					{
						// Output errors are reported rather than thrown, so one failed write does
						// not stop the retrieval.
						try
						{
							WriteOutput(data, lineEnd ? ClientContext.CrLf : ClientContext.EmptyBytes);
						}
						catch (EngineException ex) 
						{ 
							ReportException(ex);
							ReportError(ex);
						}

						if (messageBody != null)
						{
							if (populateMessageText)
							{
								messageBody.Append(data).Append(lineEnd ? ClientContext.CrLf : ClientContext.EmptyBytes);
							}
						}
					}

					if (lineEnd)
					{
						if (data.Length == 0)
						{
							// BeginRetrieve set the total to the whole message size, so header
							// bytes are subtracted to make the percentage cover only the body. The
							// guard keeps the total from going negative. For example, a total of
							// 1000 and a 20-byte header line leaves 978.
							if (transferProgress[1].total >= base.GetLineEnd().Length) { transferProgress[1].total -= base.GetLineEnd().Length; }
							BeginBody();
						}
						else
						{
							if (transferProgress[1].total >= data.Length + base.GetLineEnd().Length) { transferProgress[1].total -= data.Length + base.GetLineEnd().Length; }
							String tab = ByteSegments.Latin1String(data);
							String header_name = HeaderBlock.ParseName(tab); 
							String header_value = HeaderBlock.ParseValue(tab);
							String orig_header_value = header_value;
							if (autoDecodeHeaders) 
							{
								header_value = (codec.DecodeHeader(header_value));
							}

							AddHeader(header_name, header_value, orig_header_value);

							if (header_name.Length > 0)
							{
								if (ByteSegments.EqualsIgnoreCase(header_name, "TO"))
								{
									HeaderAccessor.SetRecipients(recipients, header_value,0);
								} 
								else if (ByteSegments.EqualsIgnoreCase(header_name, "CC"))
								{
									HeaderAccessor.SetRecipients(recipients, header_value, 1);
								}
							} 
							else if ((header_value.Length > 0) && (lastHeaderIndex > -1))
							{
								try
								{
									HeaderValue SbTemp = (HeaderValue) headers.ItemAt(lastHeaderIndex);
									if (ByteSegments.EqualsIgnoreCase("TO", SbTemp.GetName()))
									{
										HeaderAccessor.SetRecipients(recipients, SbTemp.GetValue(), 0);
									}
									else if (ByteSegments.EqualsIgnoreCase("CC", SbTemp.GetName()))
									{
										HeaderAccessor.SetRecipients(recipients, SbTemp.GetValue(), 1);
									}
								}
								catch (EngineException e)
								{
									ReportException(e);
									ReportError(e);
								}
							}

							if (header_name.Length > 0) lastHeaderName = header_name;

							// lastHeaderName carries over to folded lines, so each line of a
							// Content-Type header is passed to ReadContentCharset.
							if (ByteSegments.EqualsIgnoreCase(lastHeaderName, "Content-Type"))
							{
								codec.ReadContentCharset(header_value);

								if (messageBody != null)
								{
									messageBody.SetCharset(codec.GetContentCharset());
								}
							}
						}
					}
					break;

				case 2: // downloading a message.

					int len = data.Length;

					// Dot-unstuffing applies only at the start of a line. lineComplete records
					// whether the previous chunk ended a line, so a "." in the middle of a long
					// line that arrived in pieces is never stripped. For example, "..abc" is
					// delivered as ".abc", and a lone "." ends the message.
					if (lineComplete && len > 0 && data[0] == '.')
					{
						len--;

						// check for a terminating line.
						if (len == 0 && (!allowTerminationOctetInBody || !ServerCapabilities.InLiteral()))
						{
							CloseOutput();
							OnEndTransfer(1);
							receiveState = 0;
							ThreadWaiter.NotifyAll(syncRoot);
							break;
						}

						// The leading dot is dropped from every line except a lone "." that was
						// let through by AllowTerminationOctetInBody; that one is passed on
						// unchanged as body content.
						if (!allowTerminationOctetInBody || len > 0)
						{
							byte[] tmparray = data;
							data = new byte[len];
							ArrayCopier.Copy(tmparray, 1, data, 0, len);
						}
					}

					// This must be updated after the dot check above, because it tells the next
					// chunk whether it starts a new line.
					lineComplete = lineEnd;
					bytesReceived += len;

					if (lineEnd) { bytesReceived += 2;}

					try
					{
						WriteOutput(data, lineEnd ? ClientContext.CrLf : ClientContext.EmptyBytes);
					}
					catch (EngineException ex) 
					{ 
						ReportException(ex);
						ReportError(ex);
					}

					if (messageBody != null)
					{
						if (populateMessageText)
						{
							messageBody.Append(data).Append(lineEnd ? ClientContext.CrLf : ClientContext.EmptyBytes);
						}
					}

					// Decoding happens after the raw bytes have gone to the output and the body
					// buffer, so only the Transfer event receives the converted text.
					if (codec.GetContentCharset().Length > 0)
					{
						data = ByteSegments.Latin1Bytes( codec.Decode(data));
					}
					RaiseTransfer(1, bytesReceived, data, lineEnd);
					break;

				// Each listing line is "number size". Any line that fails to parse, including the
				// "." terminator, sets the state to 0 and ends WaitForCompletion.
				case 3:	// list
					cmd = codec.Decode(data);
					int pos = cmd.IndexOf(' ');

					try
					{
						int count = System.Int32.Parse(ByteSegments.Slice(cmd, 0, pos));
						int size = System.Int32.Parse(ByteSegments.Slice(cmd, pos + 1));
						RaiseMessageCount(count, size);
					}
					catch (System.Exception)
					{
						receiveState = 0;
					}
					break;

				// Same rule as the LIST case, but the second field is passed on as text.
				case 4:	// uidl
					cmd = codec.Decode(data);
					pos = cmd.IndexOf(' ');

					try
					{
						int count = System.Int32.Parse(ByteSegments.Slice(cmd, 0, pos));
						string size = ByteSegments.Slice(cmd, pos + 1);

						RaiseMessageList(count, size);
					}
					catch (System.Exception)
					{
						receiveState = 0;
					}
					break;
			}
		}

		/// <summary>
		///   Starts a message transfer.
		/// </summary>
		/// <remarks>
		///   The StartTransfer event is fired at the start of a GET operation.
		/// </remarks>
		public override void OnStartTransfer(int direction)
		{
			if (eventSink != null)
			{
				eventSink.FireStartTransfer(direction);
			}
		}

		/// <summary>
		///   Indicates the progress of a mail transfer.
		/// </summary>
		/// <remarks>
		///   The Transfer event will be fired periodically during a message GET
		///   operation.  All bytes received are returned as Text.
		/// </remarks>
		public void RaiseTransfer(int direction, long bytesTransferred, byte[] text, bool lineEnd)
		{
			if (eventSink != null)
			{
				eventSink.FireTransfer(direction, bytesTransferred, transferProgress[direction].Percent(bytesTransferred), text, lineEnd);
			}
		}

		/// <summary>
		///   Indicates the progress of a mail transfer.
		/// </summary>
		/// <remarks>
		///   The Transfer event will be fired periodically during a message transfer.
		/// </remarks>
		public override void HandleTransfer(int direction, long bytesTransferred, byte[] text)
		{
			if (eventSink != null)
			{
				eventSink.FireTransfer(direction, bytesTransferred, transferProgress[direction].Percent(bytesTransferred), text, false);
			}
		}

		/// <summary>
		///   Ends a message transfer.
		/// </summary>
		/// <remarks>
		///   The EndTransfer event is fired when a message transfer ends.
		/// </remarks>
		public override void OnEndTransfer(int direction)
		{
			if (eventSink != null)
			{
				eventSink.FireEndTransfer(direction);
			}
		}

		public override void FireError(int ErrorCode, string Description)
		{
			if (eventSink != null)
			{
				eventSink.FireError(ErrorCode, Description);
			}
		}

		/// <summary>
		/// The unique-id argument is empty for LIST entries; in RaiseMessageList the size argument
		/// is 0.
		/// </summary>
		public virtual void RaiseMessageCount(int Count, int Size)
		{
			if (eventSink != null)
			{
				eventSink.FireMessageList(Count, "", Size);
			}
		}

		public virtual void RaiseMessageList(int Count, string Size)
		{
			if (eventSink != null)
			{
				eventSink.FireMessageList(Count, Size, 0);
			}
		}

		/// <summary>
		///   Shows the commands exchanged with the mail server.
		/// </summary>
		/// <remarks>
		///   The PITrail event shows the commands sent to and the responses received
		///   from the mail server.
		/// </remarks>
		public override void LogTrail(int direction, string Message)
		{
			if (eventSink != null)
			{
				eventSink.FirePITrail(direction, Message);
			}
		}

		/// <summary>
		///   This event is fired once for each message header received.
		/// </summary>
		/// <remarks>
		///   This event is fired once for each message header received.
		/// </remarks>
		public virtual void AddHeader(string Field, string Value, string Orig)
		{
			// some POPs do not properly return enough lines for multipart messages.
			// handle this situation by reconstructing the headers.

			HeaderValue sb;

			// A line with no name continues the last header. maxHeaders of -1 means no limit;
			// otherwise headers keep growing only while the count is within the limit. The Header
			// event fires even when a line is dropped.
			if ((Field.Length == 0) && (headers.Size() > 0) && ((maxHeaders == -1) || (headers.Size() <= maxHeaders)))
			{
				// only use this in spec-violating situations.
				sb = (HeaderValue) headers.Last();
				Orig = Orig.Trim();
				// When one encoded word ends "?=" and the next begins "=?", the values are joined
				// with no separator, because whitespace between adjacent encoded words is not part
				// of the decoded text.
				if ((autoDecodeHeaders && lastOriginalValue.EndsWith("?=")) && (Orig.StartsWith("=?")))
				{
					sb.SetValue(sb.GetValue() + Value);
				}
				else
				{
					sb.AppendValue(Value);
				}
			}
			else
			{
				// A new header is stored only while the count is below maxHeaders. lastHeaderIndex
				// points at it for later continuation lines.
				if ((maxHeaders == -1) || (headers.Size() < maxHeaders))
				{
					headers.Append(new HeaderValue(Field, Value));
					lastHeaderIndex = (headers.Size() - 1);
				}
			}

			lastOriginalValue = Orig;

			if (eventSink != null)
			{
				eventSink.FireHeader(Field, Value);
			}
		}
	}
}
