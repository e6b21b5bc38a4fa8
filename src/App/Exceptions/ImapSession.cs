/*
 * Runs an IMAP client session: public methods store their inputs in fields and call RunCommand
 * with an action id, and performAction turns that id into one or more tagged commands through
 * sendIMAPCommand. sendIMAPCommand reads reply lines until the tagged completion and sends each
 * untagged line to a process* parser chosen by fcurrentAction and fresponseMode; for most actions
 * ReadResponseBody first joins any {n} literal into the line. The parsers fill shared per-message
 * fields, the header list and the mailbox, info and part lists, and raise On* callbacks that
 * forward to the event sink when one is set. Only one action runs at a time: performAction records
 * fcurrentAction under syncRoot and its finally block clears it, except that a running IDLE lets
 * the next call send DONE instead.
 */
using System;
using System.IO;
using System.Threading;

namespace App.Exceptions
{
	/// <summary>
	/// Keeps all session and last-message state in fields. The parsers overwrite these fields as
	/// replies arrive, so a value read after a command reflects the most recent message or mailbox
	/// reply seen.
	/// </summary>
	internal class ImapSession : IAuthSettings
	{
      // --properties--
      private string faclIdentifier = "";
      private string faclRights = "";
      /// <summary>
      /// Id of the action now running, with 0 meaning none (see IsIdle). The value 52 marks a
      /// running IDLE, which lets performAction accept a second call and send DONE instead of
      /// throwing busy.
      /// </summary>
      private int fcurrentAction = 0;
      /// <summary>
      /// Set to 29 while a search fetches each hit and to 30 while a SORT runs, so sendIMAPCommand
      /// routes untagged lines by phase and not by action id alone; performAction resets it to 0
      /// when each action starts and ends.
      /// </summary>
      private int fresponseMode = 0;
      private string frawCommand = "";
      private string fmailbox = "Inbox";
      private string fmailboxFlags = "";
      private string fbodyEncoding = "";
      private string fbodyCharset = "";
      private string fcontentType = "";
      private int fmessageCount = 0;
      private string fdate = "";
      private string finternalDate = "";
      private string fflags = "";
      private string ffrom = "";
      /// <summary>
      /// A value of -1 means unlimited; addHeaderLine compares the header count with it before
      /// adding a header or a continuation.
      /// </summary>
      private int fheaderLimit = -1;
      private ObjectList fheaders = new ObjectList();
      private string fuid = "";
      private string finReplyTo = "";
      private string fmessageId = "";
      private string freplyTo = "";
      private string fsender = "";
      private string fmessageSet = "";
      private string fgmailMessageId = "";
      private string fgmailThreadId = "";
      private string fgmailLabels = "";
      /// <summary>
      /// fsize and fsizeLong are always assigned together from the same parsed size; fsizeLong can
      /// also be set directly through the MessageSizeLong setting.
      /// </summary>
      private long fsize = 0;
      private long fsizeLong = 0;
      private string fsubject = "";
      /// <summary>
      /// Receives body bytes only when there is no output stream or local file; processMessageInfo
      /// and processBodyResponse each replace it with a new buffer.
      /// </summary>
      private ByteBuffer fmessageData = new ByteBuffer();
      private string fmessageCharset = "";
      private string fnewMailboxName = "";
      private string fpartId = "";
      private string fpassword = "";
      private int frecent = 0;
      private string fmimePartHeaders = "";
      private string fsearchCriteria = "";
      private string fsortCriteria = "";
      /// <summary>
      /// Item list sent by FetchMessageInfo and by the fetch phase of a search; when it names BODY,
      /// processFetchResponse ignores FETCH lines that carry no BODY item.
      /// </summary>
      private string ffetchOption = "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODYSTRUCTURE)";
      private bool fenableIdle = false;
      private bool fuseUid = false;
      private bool fpeek = false;
      private string fuser = "";
      /// <summary>
      /// Stays null until the first search action sets it; a search stores the untagged SEARCH or
      /// SORT line here and then walks its ids.
      /// </summary>
      private string fsearchResponse = null;
      /// <summary>
      /// Set only after SELECT or EXAMINE completes with OK and cleared when a new connection is
      /// opened; RequireSelected throws while it is false.
      /// </summary>
      private bool fmailboxSelected = false;
      private bool foverwrite = false;
      /// <summary>
      /// Offset and limit are 1-based positions: the range sent starts at offset minus 1 and spans
      /// limit minus offset plus 1 bytes (see actions 21 and 22).
      /// </summary>
      private long fpartOffset = 0;
      private long fpartLimit = 0;
      private bool fignoreEmptyHeaderFields = false;
      private bool ffetchPartsEnabled = false;
      private bool fautoDecodeHeaders = true;
      private bool falwaysReturnUids = false;
      private string fuidValidity = "";
      /// <summary>
      /// When true, a search reports the bare ids from the SEARCH or SORT line and sends no FETCH
      /// for them; the FetchAfterSearch setting stores its inverse.
      /// </summary>
      private bool fskipFetchAfterSearch = false;
      private string fauthorizationIdentity = "";
      private string fpartTransferEncoding = "";
      private string fpartCharset = "";
      /// <summary>
      /// Incremented before each command and sent in decimal as the tag; sendLine checks the OK
      /// against its current value, so it must not change between a command and its continuation
      /// lines.
      /// </summary>
      private int ftagCounter = 0;
      /// <summary>
      /// Set only when the thread target or event sink implements ImapEventSink; every On* callback
      /// checks it for null before forwarding.
      /// </summary>
      private ImapEventSink fsink = null;
      /// <summary>
      /// For these three limits, -1 stores every entry, a positive value caps the stored count, and
      /// 0 stores none, because the On* checks require limit &gt; 0; the sink is notified in every
      /// case.
      /// </summary>
      private int fmessagePartLimit = -1;
      private int fmessageInfoLimit = -1;
      private int fmailboxLimit = -1;
      private ObjectList faddresses = new ObjectList();
      private ObjectList fmessageParts = new ObjectList();
      private ObjectList fmessageInfos = new ObjectList();
      private ObjectList fmailboxes = new ObjectList();
      /// <summary>
      /// When true, quoteMailbox and decodeMailbox convert mailbox names to and from modified
      /// UTF-7.
      /// </summary>
      private bool futf7MailboxNames = true;
      /// <summary>
      /// Shared by mailbox-name conversion, switched to modified UTF-7 in the constructor, and by
      /// quoted-printable decoding in getDecodedData.
      /// </summary>
      private ByteEncoder fencoder = new ByteEncoder(null, new object());
      private string fappendToMailboxDateTime = "";
      private bool fuseAttachmentNameParam = true;
      /// <summary>
      /// When storeKeyword is non-empty, formatFlag sends it with storeArgument in place of FLAGS
      /// and fflags.
      /// </summary>
      protected internal string storeKeyword = "";
      protected internal string storeArgument = "";
      /// <summary>
      /// When true and an output is set, header text is written to the output ahead of the body,
      /// and processBodyResponse does not reopen the local file.
      /// </summary>
      private bool fincludeHeaders = false;

		// --methods--

		public ImapSession(object threadTarget, object syncObject) : base(threadTarget, syncObject) {
            if (threadTarget is ImapEventSink) {
               fsink = (ImapEventSink) threadTarget;
            }
            SetLineEnd(ClientContext.CrLf);
            fencoder.SetModifiedUtf7(true);
            try {
               SetLineLimit(262144);
               SetRemotePort(143);
            }
            catch (EngineException) { }
            defaultPort = 143;
		}

        //Set target for callback events
        public override void SetEventSink(object obj)
        {
            if (obj is ImapEventSink)
            {
                fsink = (ImapEventSink)obj;
            }
            base.SetEventSink(obj);
        }

		/// <summary>
		/// Mode 6 also sets kerberosAuth before base stores the mode; the connect action runs the
		/// GSSAPI exchange for authMechanism 6.
		/// </summary>
		public override void SetAuthMechanism(int mode) {
			if (mode==6) {
				kerberosAuth=true;
			}
			//call base
			base.SetAuthMechanism(mode);
		}

		/// <summary>
		/// After base handles the mode, 0 clears the codec charset and 1 sets ISO-2022-JP; any
		/// other mode leaves the codec as base set it.
		/// </summary>
		public override void SetCodePageMode(int mode) {
			base.SetCodePageMode(mode);

			if (mode == 0) {
				codec.SetCharset(null);
			}
			else if (mode == 1) {
				codec.SetCharset("ISO-2022-JP");
			}
		}

     /// <summary>
     /// Get-or-set for named settings: a query returns the current value as text, otherwise the
     /// value is stored and control falls through to return an empty string, and unknown names go
     /// to base. FetchMessageMIMEPartHeaders runs a command when set and returns the fetched
     /// headers, and PrivateSimpleSearch runs a search when queried.
     /// </summary>
     protected internal override string ReadSetting(CommandArgs setting)
     {
         if (setting.NameIs("AlwaysReturnUIDs"))
         {
             if (setting.IsQuery())
                 return "" + falwaysReturnUids;
             else
                 falwaysReturnUids = setting.GetBool();
         }
         else if (setting.NameIs("PrivateSimpleSearch"))
         {
             // Query-only: setting PrivateSimpleSearch stores nothing and returns an empty string.
             if (setting.IsQuery())
                 return simpleSearch();
         }
         else if (setting.NameIs("FetchOption"))
         {
             if (setting.IsQuery())
                 return ffetchOption;
             else
                 ffetchOption = setting.GetValue();
         }
         else if (setting.NameIs("EnableIMAPIDLE"))
         {
             if (setting.IsQuery())
                 return "" + fenableIdle;
             else
                 fenableIdle = setting.GetBool();
         }
         else if (setting.NameIs("MessagePartLimit"))
         {
             if (setting.IsQuery())
                 return "" + fmessagePartLimit;
             else
                 fmessagePartLimit = setting.GetInt();
         }
         else if (setting.NameIs("MessageInfoLimit"))
         {
             if (setting.IsQuery())
                 return "" + fmessageInfoLimit;
             else
                 fmessageInfoLimit = setting.GetInt();
         }
         else if (setting.NameIs("MailboxLimit"))
         {
             if (setting.IsQuery())
                 return "" + fmailboxLimit;
             else
                 fmailboxLimit = setting.GetInt();
         }
         else if (setting.NameIs("HeaderLimit"))
         {
             if (setting.IsQuery())
                 return "" + fheaderLimit;
             else
                 fheaderLimit = setting.GetInt();
         }
         else if (setting.NameIs("IgnoreEmptyHeaderFields"))
         {
             if (setting.IsQuery())
                 return "" + fignoreEmptyHeaderFields;
             else
                 fignoreEmptyHeaderFields = setting.GetBool();
         }
         else if (setting.NameIs("AuthorizationIdentity"))
         {
             if (setting.IsQuery())
                 return "" + fauthorizationIdentity;
             else
                 fauthorizationIdentity = setting.GetValue();
         }
         else if (setting.NameIs("AutoDecodeHeaders"))
         {
             // Goes through the accessors, which read and write fautoDecodeHeaders.
             if (setting.IsQuery())
                 return "" + GetDecodeHeaders();
             else
                 SetDecodeHeaders(setting.GetBool());
         }
         else if (setting.NameIs("FetchAfterSearch"))
         {
             // Stored inverted, so true means each search hit is fetched and false means only ids
             // are reported.
             if (setting.IsQuery())
                 return "" + !fskipFetchAfterSearch;
             else
                 fskipFetchAfterSearch = !setting.GetBool();
         }
         else if (setting.NameIs("MessageSizeLong"))
         {
             if (setting.IsQuery())
                 return "" + fsizeLong;
             else
                 fsizeLong = setting.GetLong();
         }
         else if (setting.NameIs("FetchMessageMIMEPartHeaders"))
         {
             if (setting.IsQuery())
                 return "";
             else
             {
                 // The raw value is the part id; this runs action 51 at once and returns the
                 // trimmed MIME header block it fetched.
                 FetchPartHeaders(setting.GetRawValue());
                 return fmimePartHeaders;
             }
         }
         else if (setting.NameIs("UTF7MailboxNames"))
         {
             if (setting.IsQuery())
                 return "" + futf7MailboxNames;
             else
                 futf7MailboxNames = setting.GetBool();
         }
         else if (setting.NameIs("AppendToMailboxDateTime"))
         {
             if (setting.IsQuery())
                 return fappendToMailboxDateTime;
             else
                 fappendToMailboxDateTime = setting.GetValue();
         }
         else if (setting.NameIs("UseAttachmentNameParam"))
         {
             if (setting.IsQuery())
                 return "" + fuseAttachmentNameParam;
             else
                 fuseAttachmentNameParam = setting.GetBool();
         }
         else if (setting.NameIs("AuthMechanism"))
         {
             if (setting.IsQuery())
                 return "" + base.GetAuthMechanism();
             else
                 SetAuthMechanism(setting.GetInt());
         }
         else if (setting.NameIs("IncludeHeaders"))
         {
             if (setting.IsQuery())
                 return "" + fincludeHeaders;
             else 
                 fincludeHeaders = setting.GetBool();
         }
         else
             return base.ReadSetting(setting);

         // Reached after any successful set and after a query of a setting that has no query form.
         return "";
     }

      /// <summary>
      /// Action 10 sends APPEND to fmailbox with the message built from fheaders and the body, plus
      /// fflags and fappendToMailboxDateTime when set; it needs a selected mailbox.
      /// </summary>
      public void Append()
      {
         RunCommand(10);
      }

      /// <summary>
      /// Action 12 sends CHECK and needs a selected mailbox.
      /// </summary>
      public void CheckMailbox()
      {
         RunCommand(12);
      }

      /// <summary>
      /// Action 14 sends CLOSE and needs a selected mailbox; fmailboxSelected is not cleared by it.
      /// </summary>
      public void CloseMailbox()
      {
         RunCommand(14);
      }

      /// <summary>
      /// Action 2 opens the connection and TLS when not connected, then authenticates; other
      /// actions also run it on their own when the connection has dropped.
      /// </summary>
      public void Connect()
      {
         RunCommand(2);
      }

      /// <summary>
      /// Action 11 sends COPY, or UID COPY when UseUid is on, of fmessageSet into fmailbox, after
      /// any sort criteria have reordered the set.
      /// </summary>
      public void CopyMessages()
      {
         RunCommand(11);
      }

      /// <summary>
      /// Action 6 sends CREATE for fmailbox.
      /// </summary>
      public void CreateMailbox()
      {
         RunCommand(6);
      }

      /// <summary>
      /// Action 7 sends DELETE for fmailbox.
      /// </summary>
      public void DeleteMailbox()
      {
         RunCommand(7);
      }

      /// <summary>
      /// Action 27 sends STORE +FLAGS (\Deleted) for fmessageSet; the messages remain until an
      /// expunge.
      /// </summary>
      public void MarkDeleted()
      {
         RunCommand(27);
      }

      /// <summary>
      /// The identifier is kept in a field because performAction takes only an action id.
      /// </summary>
      public void DeleteAcl(string identifier)
      {
         faclIdentifier = identifier;
         RunCommand(32);
      }

      /// <summary>
      /// Action 31 sends GETACL for fmailbox; each identifier and rights pair in the reply is
      /// reported through OnMailboxAcl.
      /// </summary>
      public void GetAcl()
      {
         RunCommand(31);
      }

      /// <summary>
      /// Action 33 sends identifier and rights joined by a space as one argument after the mailbox.
      /// </summary>
      public void SetAcl(string identifier, string rights)
      {
         faclIdentifier = identifier;
         faclRights = rights;
         RunCommand(33);
      }

      /// <summary>
      /// Runs Search with fetching turned off so only ids are reported, then returns the text after
      /// the second space of the captured untagged line. For example, a reply of "* SEARCH 4 9 12"
      /// gives "4 9 12", and a line with fewer than two spaces gives "". The finally block turns
      /// fetching back on even if Search throws.
      /// </summary>
      private string simpleSearch()
      {
          fskipFetchAfterSearch = true;
          try
          {
              Search(fsearchCriteria);

              // The first space follows the "*" of the untagged line.
              int sp3 = fsearchResponse.IndexOf(" ");
              if (sp3 == -1)
                  return "";
              // The second space follows the SEARCH or SORT keyword, so what comes after it is the
              // id list.
              sp3 = fsearchResponse.IndexOf(" ", sp3 + 1);
              if (sp3 == -1)
                  return "";

              return ByteSegments.Slice(fsearchResponse, sp3 + 1);
          }
          finally
          {
              fskipFetchAfterSearch = false;
          }
      }

      /// <summary>
      /// Action 3 sends LOGOUT and closes the connection; it does nothing when not connected and is
      /// never preceded by an automatic reconnect.
      /// </summary>
      public void Logout()
      {
         RunCommand(3);
      }

      /// <summary>
      /// Action 5 sends EXAMINE; like Select it clears flags and counts, but it keeps fuidValidity.
      /// </summary>
      public void ExamineMailbox()
      {
         RunCommand(5);
      }

      /// <summary>
      /// Action 13 sends EXPUNGE; untagged EXPUNGE and EXISTS lines are handled by the status
      /// parsing.
      /// </summary>
      public void ExpungeMailbox()
      {
         RunCommand(13);
      }

      /// <summary>
      /// Action 20 fetches headers of fmessageSet, as BODY.PEEK[HEADER] when peek mode is on and
      /// RFC822.HEADER otherwise, into fheaders.
      /// </summary>
      public void FetchHeaders()
      {
         RunCommand(20);
      }

      public void FetchMessageInfo()
      {
         // Clears both charsets before action 19, so a charset from an earlier structure or part
         // is not applied to a body fetched after a multipart message, for which
         // parseBodyStructure sets none.
         fbodyCharset = "";
         fpartCharset = "";
         RunCommand(19);
      }

      /// <summary>
      /// Fetches one MIME part. It refuses an existing local file when Overwrite is off and stores
      /// the part id; when part fetching is on, it first reads the part's MIME headers with action
      /// 50 so writeBodyLine can undo the transfer encoding and processBodyResponse can apply the
      /// charset. With IncludeHeaders and an output, it opens the local file at offset 0 and writes
      /// the part headers with action 51 before the body with action 22, so both go into one
      /// output. The finally block closes the output on every path.
      /// </summary>
      public void Fetch(string partId)
      {
         if (!foverwrite && localFile.Length > 0)
         {
            FileReference file = new FileReference(localFile);
            if (file.Exists())
               throw new EngineException(318, "LocalFile already exists and Overwrite is False.");
         }
         SetPartIdValue(partId);
         if (ffetchPartsEnabled)
         {
            // Cleared first so a part without a Content-Transfer-Encoding or charset does not
            // inherit the previous part's values.
            fpartTransferEncoding = "";
            fpartCharset = "";
            RunCommand(50);
         }
         try
         {
            if (HasOutput() && fincludeHeaders)
            {
               try
               {
                  if (localFile.Length != 0)
                     OpenLocalFile(0L);
               }
               catch (EngineException ge)
               {
                  // A failure to open the file is reported and the fetch still goes on.
                  ReportException((Exception)ge);
                  this.ReportError(ge);
               }
               // Calls performAction directly to pass the part id, because RunCommand always
               // passes an empty one.
               performAction(51, partId);
            }
            RunCommand(22);
         }
         finally
         {
            base.CloseOutput();
         }
      }

      /// <summary>
      /// Same flow as Fetch for the whole message text: with IncludeHeaders and an output, the
      /// message header (action 20) is written before the text (action 21), and the output is
      /// closed in the finally block.
      /// </summary>
      public void FetchText()
      {
         if (!foverwrite && localFile.Length > 0)
         {
            FileReference file = new FileReference(localFile);
            if (file.Exists())
               throw new EngineException(318, "LocalFile already exists and Overwrite is False.");
         }
         try
         {
            if (HasOutput() && fincludeHeaders)
            {
               try
               {
                  if (localFile.Length != 0)
                     OpenLocalFile(0L);
               }
               catch (EngineException ge)
               {
                  ReportException((Exception)ge);
                  this.ReportError(ge);
               }
               RunCommand(20);
            }
            RunCommand(21);
         }
         finally
         {
            base.CloseOutput();
         }
      }

      /// <summary>
      /// Action 15 clears the mailbox list and sends LIST with an empty reference and fmailbox as
      /// the pattern.
      /// </summary>
      public void ListMailboxes()
      {
         RunCommand(15);
      }

      /// <summary>
      /// Action 16 is LSUB with the same arguments as ListMailboxes.
      /// </summary>
      public void ListSubscribed()
      {
         RunCommand(16);
      }

        /// <summary>
        /// Delegates the conversion entirely to MailboxNameEncoder.ToLocalDate.
        /// </summary>
        public string LocalizeDate(string date)
        {
            return MailboxNameEncoder.ToLocalDate(date);
        }

      /// <summary>
      /// Action 26 sends COPY into fmailbox and then STORE +FLAGS (\Deleted) on the same set; the
      /// source messages remain until an expunge.
      /// </summary>
      public void MoveMessages()
      {
         RunCommand(26);
      }

      /// <summary>
      /// Action 1 sends NOOP; untagged FLAGS, EXISTS, RECENT and OK lines in its reply update the
      /// mailbox status fields.
      /// </summary>
      public void Noop()
      {
         RunCommand(1);
      }

      /// <summary>
      /// Action 8 sends RENAME from fmailbox to the new name, both quoted and encoded by
      /// quoteMailbox.
      /// </summary>
      public void RenameMailbox(string newName)
      {
         fnewMailboxName = newName;
         RunCommand(8);
      }

      /// <summary>
      /// Action 23 sends STORE FLAGS without a sign, which replaces the messages' flags with fflags
      /// or the store keyword argument.
      /// </summary>
      public void ResetMessageFlags()
      {
         RunCommand(23);
      }

      public void Search(string criteria)
      {
         // A null criteria string becomes "", which the sort branch turns into ALL.
         fsearchCriteria = (criteria != null) ? criteria : "";
         RunCommand(9);
      }

      public void Select()
      {
         RunCommand(4);
      }

      /// <summary>
      /// Overwrites fflags, which Append and the other flag actions also send, then runs action 24
      /// with +FLAGS.
      /// </summary>
      public void AddMessageFlags(string flags)
      {
         fflags = flags;
         RunCommand(24);
      }

      /// <summary>
      /// Action 17 sends SUBSCRIBE for fmailbox.
      /// </summary>
      public void Subscribe()
      {
         RunCommand(17);
      }

      /// <summary>
      /// Action 25 sends -FLAGS with the current fflags or store keyword argument.
      /// </summary>
      public void UnsetMessageFlags()
      {
         RunCommand(25);
      }

      /// <summary>
      /// Action 18 sends UNSUBSCRIBE for fmailbox.
      /// </summary>
      public void UnsubscribeMailbox()
      {
         RunCommand(18);
      }

      public void SetMessageStream(MessageStreamAdapter stream)
      {
         SetOutputStream(stream);
         // When a stream is in place, localFile is cleared so body and header output go to the
         // stream and no file is opened.
         if (outputStream != null)
            localFile = "";
      }

      public void FetchPartHeaders(string partId)
      {
         // Action 51 with this part id stores the trimmed header block in fmimePartHeaders and the
         // parsed headers in fheaders.
         performAction(51, partId);
      }

      public bool GetPeekMode()
      {
         return fpeek;
      }

      /// <summary>
      /// When true, header and text fetches use BODY.PEEK forms in place of RFC822.HEADER,
      /// RFC822.TEXT and BODY.
      /// </summary>
      public void SetPeekMode(bool value)
      {
         fpeek = value;
      }

      /// <summary>
      /// 1-based: the command sends offset minus 1, so both 0 and 1 start at the first byte.
      /// </summary>
      public void SetPartOffset(long value)
      {
         fpartOffset = value;
      }

      public long GetPartOffset()
      {
         return fpartOffset;
      }

      /// <summary>
      /// An inclusive end position: with offset 11 and limit 20, the command carries &lt;10.10&gt;,
      /// ten bytes starting at byte 10.
      /// </summary>
      public void SetPartLimit(long value)
      {
         fpartLimit = value;
      }

      public long GetPartLimit()
      {
         return fpartLimit;
      }

      public void SendCommand(string command)
      {
         // The text goes out after the tag exactly as given; only "IDLE", in any letter case and
         // with IMAP IDLE enabled, uses action 52, which lifts the timeout and lets a later call
         // end the idle by sending DONE.
         frawCommand = (command != null) ? command : "";
         if (fenableIdle && ByteSegments.EqualsIgnoreCase(command, "IDLE"))
            RunCommand(52);
         else
            RunCommand(28);
      }

      public string GetMailboxName()
      {
         return fmailbox;
      }

      public void SetMailboxName(string value)
      {
         // Null becomes "", which quoteMailbox then sends as an empty quoted string.
         fmailbox = (value != null) ? value : "";
      }

      /// <summary>
      /// Filled from the untagged FLAGS line of the last SELECT, EXAMINE or NOOP and cleared when a
      /// SELECT or EXAMINE begins.
      /// </summary>
      public string GetSelectedFlags()
      {
         return fmailboxFlags;
      }

      /// <summary>
      /// The To, Cc and Bcc addresses of the last parsed envelope, with kinds 0, 1 and 2;
      /// processMessageInfo swaps in a new list for each message, so a list obtained earlier keeps
      /// its old addresses.
      /// </summary>
      public ObjectList GetMessageRecipients()
      {
         return faddresses;
      }

      /// <summary>
      /// Cleared at the start of each search and each message info fetch, and filled by
      /// OnMessageInfo up to MessageInfoLimit.
      /// </summary>
      public ObjectList GetMessageInfos()
      {
         return fmessageInfos;
      }

      public int GetMessageInfoCount()
      {
         return fmessageInfos.Size();
      }

      /// <summary>
      /// Cleared at each body structure parse; a single-part message adds no entries.
      /// </summary>
      public ObjectList GetMessageParts()
      {
         return fmessageParts;
      }

      public int GetMessagePartCount()
      {
         return fmessageParts.Size();
      }

      /// <summary>
      /// Cleared at the start of each LIST or LSUB action and filled by OnMailboxList up to
      /// MailboxLimit.
      /// </summary>
      public ObjectList GetMailboxEntries()
      {
         return fmailboxes;
      }

      public int GetMailboxEntryCount()
      {
         return fmailboxes.Size();
      }

      /// <summary>
      /// These mail port and server accessors simply pass through to the remote port and host of
      /// the base.
      /// </summary>
      public int GetMailPort()
      {
         return GetRemotePort();
      }

      public void SetMailPort(int value)
      {
         SetRemotePort(value);
      }

      public string GetMailServer()
      {
         return GetRemoteHost();
      }

      public void SetMailServer(string value)
      {
         SetRemoteHost(value);
      }

      /// <summary>
      /// Set only from a single-part body structure; it is reset to "" for each message.
      /// </summary>
      public string GetMessageContentEncoding()
      {
         return fbodyEncoding;
      }

      /// <summary>
      /// For multipart messages this is "multipart/" followed by the subtype token; for single-part
      /// ones, it is type and subtype as sent.
      /// </summary>
      public string GetMessageContentType()
      {
         return fcontentType;
      }

      public int GetMessageCount()
      {
         return fmessageCount;
      }

      /// <summary>
      /// The envelope date text as sent, with NIL turned into "".
      /// </summary>
      public string GetEnvelopeDate()
      {
         return fdate;
      }

      /// <summary>
      /// The INTERNALDATE item as sent, with NIL turned into "".
      /// </summary>
      public string GetInternalDate()
      {
         return finternalDate;
      }

      public string GetMessageFlags()
      {
         return fflags;
      }

      /// <summary>
      /// Null becomes ""; with an empty value, padParens sends "()".
      /// </summary>
      public void SetMessageFlags(string value)
      {
         fflags = (value != null) ? value : "";
      }

      public string GetMessageFrom()
      {
         return ffrom;
      }

      public ObjectList GetHeaders()
      {
         return fheaders;
      }

      /// <summary>
      /// Returns unfolded "name: value" lines, each ending in CRLF, with no blank line after them.
      /// </summary>
      public string GetHeaderText()
      {
         return BuildHeaderText(false);
      }

      public void AddHeader(string text)
      {
         // Parses the text into fheaders; APPEND sends these headers folded, followed by a blank
         // line, ahead of the body.
         HeaderBlock.ParseHeaders(fheaders, text);
      }

      /// <summary>
      /// Holds the message sequence number unless the FETCH reply also carried a UID item, which
      /// replaces it.
      /// </summary>
      public string GetMessageUid()
      {
         return fuid;
      }

      public string GetMessageInReplyTo()
      {
         return finReplyTo;
      }

      /// <summary>
      /// The envelope message-id field, with NIL turned into "".
      /// </summary>
      public string GetMessageNetId()
      {
         return fmessageId;
      }

      public string GetMessageReplyTo()
      {
         return freplyTo;
      }

      public string GetMessageSender()
      {
         return fsender;
      }

      public string GetMessageSet()
      {
         return fmessageSet;
      }

      public void SetMessageSet(string value)
      {
         fmessageSet = (value != null) ? value : "";
      }

      public long GetMessageSize()
      {
         return fsize;
      }

      public string GetMessageSubject()
      {
         return fsubject;
      }

      public string GetMessageBody()
      {
         // Decodes the buffered bytes with the charset found for the fetched body or part; when
         // none was found, it falls back to the session codec.
         if (fmessageCharset.Length > 0)
            return ByteSegments.Decode(fmessageData.ToArray(), fmessageCharset);
         else
            return codec.Decode(fmessageData.ToArray());
      }

      public void SetMessageBody(string value)
      {
         string text = (value != null) ? value : "";
         // Encoded with the session codec and the stored charset cleared, so GetMessageBody
         // decodes with the same codec.
         fmessageData.SetBytes(codec.Encode(text));
         fmessageCharset = "";
      }

      /// <summary>
      /// When on, body lines are decoded by transfer encoding, a part fetch first reads the part's
      /// MIME headers, and the part charset is used for the body text.
      /// </summary>
      public void SetFetchPartsEnabled(bool value)
      {
         ffetchPartsEnabled = value;
      }

      public bool GetFetchPartsEnabled()
      {
         return ffetchPartsEnabled;
      }

      public void SetDecodeHeaders(bool value)
      {
         fautoDecodeHeaders = value;
      }

      public bool GetDecodeHeaders()
      {
         return fautoDecodeHeaders;
      }

      public bool GetOverwrite()
      {
         return foverwrite;
      }

      public void SetOverwrite(bool value)
      {
         foverwrite = value;
      }

      public void SetPartIdValue(string value)
      {
         // Null becomes "", which actions 22 and 50 reject as an invalid part id.
         fpartId = (value != null) ? value : "";
      }

      public string GetPassword()
      {
         return fpassword;
      }

      public void SetPassword(string value)
      {
         fpassword = (value != null) ? value : "";
      }

      public int GetRecentCount()
      {
         return frecent;
      }

      public string GetSortCriteria()
      {
         return fsortCriteria;
      }

      /// <summary>
      /// Strips enclosing parentheses again and again: a leading "(" is always removed, a final ")"
      /// only when present. For example, "((DATE))" becomes "(DATE)" and then "DATE", and "(DATE"
      /// becomes "DATE". The value is stored bare because search and applySortCriteria add one pair
      /// of parentheses themselves.
      /// </summary>
      public void SetSortCriteria(string value)
      {
         if (value == null)
            value = "";
         while (value.StartsWith("("))
         {
            int end = value.Length;
            if (value[end - 1] == ')')
               end--;
            value = ByteSegments.Slice(value, 1, end);
         }
         fsortCriteria = value;
      }

      public bool GetUseUid()
      {
         return fuseUid;
      }

      public string GetUidValidity()
      {
         return fuidValidity;
      }

      public void SetUseUid(bool value)
      {
         fuseUid = value;
      }

      public string GetUserName()
      {
         return fuser;
      }

      public void SetUserName(string value)
      {
         fuser = (value != null) ? value : "";
      }

      protected internal override string ReadBytes(byte[] buffer, int index, int count) {
        // Decodes the received bytes with the session codec.
        return codec.Decode(buffer, index, count);
      }

      protected internal override int GetAvailableBytes() {
         return 0;
      }

        /// <summary>
        /// Hook for subclasses to rewrite criteria; it is applied only to plain SEARCH and not to
        /// the SORT form.
        /// </summary>
        protected internal virtual string TransformCriteria(string criteria)
        {
            return criteria;
        }

		/// <summary>
		/// Reads one logical response. For most actions, while the line ends in a literal marker
		/// {n}, it reads exactly n more characters raw, adds them after a CRLF, and then reads the
		/// next line, joining everything. For example, "* 1 FETCH (BODY[HEADER] {5}", then "abcde",
		/// then ")" become "* 1 FETCH (BODY[HEADER] {5}\r\nabcde)". Body fetches 21 and 22 instead
		/// get one line per call, because processBodyResponse reads the literal itself line by
		/// line.
		/// </summary>
		internal override void ReadResponseBody() {
            try
            {
                // Literal mode stays on for the whole read and is switched off in the finally
                // block, even on a read failure.
                ServerCapabilities.SetLiteralMode(true);
                if (fcurrentAction == 21 || fcurrentAction == 22)
                {
                    base.ReadResponseBody();
                    return;
                }
                TextBuffer sb = new TextBuffer();
                while (true)
                {
                    base.ReadResponseBody();
                    sb.Append(lastReply);

                    //If there is no literal to read, the response is complete
                    if (!lastReply.EndsWith("}")) break;

                    // The count is the text between the last "{" and the final "}".
                    int literalStart = lastReply.LastIndexOf("{") + 1;
                    int numBytes = int.Parse(ByteSegments.Slice(lastReply, literalStart, lastReply.Length - 1));
                    sb.Append("\r\n");

                    transferProgress[1].total = numBytes;
                    if (numBytes > 0)
                    {
                        // Message info fetches (action 19) raise no transfer events for the
                        // literals inside their replies.
                        if (fcurrentAction != 19) OnStartTransfer(1);
                        // The line terminator is cleared while the literal is read raw and set
                        // back to CRLF after it.
                        SetLineEnd(ClientContext.EmptyBytes);
                        lock (syncRoot)
                        {
                            for (int received = 0; received < numBytes; )
                            {
                                int remaining = numBytes - received;
                                // Tells ServerCapabilities how much of the literal is still due
                                // before each receive.
                                ServerCapabilities.SetRemaining(remaining);

                                SetWaiting(true);
                                ReceiveNext();

                                if (receiveBuffer.Length() > 0)
                                {
                                    // Takes no more than the literal still needs, leaving any data
                                    // after it in receiveBuffer for the next line read; with 3
                                    // bytes remaining and 10 buffered, 3 are taken and 7 stay.
                                    int available = Math.Min(remaining, receiveBuffer.Length());

                                    received += available;

                                    string fetched = receiveBuffer.Substring(0, available);
                                    receiveBuffer.Remove(0, available);
                                    if (fcurrentAction != 19) OnTransfer(1, received, fetched);

                                    sb.Append(fetched);
                                }
                            }
                            SetWaiting(false);
                        }
                        if (fcurrentAction != 19) OnEndTransfer(1);
                        ServerCapabilities.SetRemaining(0);
                        SetLineEnd(ClientContext.CrLf);
                    }
                }
                // The joined text replaces lastReply, so the parsers see the literals inline.
                lastReply = sb.GetText();
            }
            finally
            {
                ServerCapabilities.SetLiteralMode(false);
            }
		}

      /// <summary>
      /// Any failure, including null, non-numeric or overflowing text, gives 0.
      /// </summary>
      internal static int ParseIntOrZero(string num) {
         try {
            return int.Parse(num);
         } catch (Exception) {
            return 0;
         }
      }

      /// <summary>
      /// Same as ParseIntOrZero for long values.
      /// </summary>
      internal static long ParseLongOrZero(string num) {
         try {
            return long.Parse(num);
         } catch (Exception) {
            return 0;
         }
      }

      /// <summary>
      /// Walks the tokens as name/value pairs and returns the header-decoded value of the first
      /// name equal to field, ignoring case. A name left without a value, or no match, gives "".
      /// For example, searching CHARSET "UTF-8" NAME "a.txt" for NAME returns the value given after
      /// NAME.
      /// </summary>
      private string getParameterValue(string data, string field) {
         TokenReader pp = new TokenReader(data, true);

         while (pp.HasMore()) {
             string item = pp.Next();
             if (!pp.HasMore()) return "";
             string value = pp.Next();
             if (ByteSegments.EqualsIgnoreCase(item, field))
                 return decodeHeaderValue(value);
         }
         return "";
      }

      /// <summary>
      /// Skips leading tokens that start with "(", which are the child parts, and reads the first
      /// other token as the subtype, such as the MIXED that follows the child parts of a mixed
      /// structure; a structure with no such token gives "".
      /// </summary>
      private string getMultipartSubtype(string body) {
         string next = null;
         TextBuffer subtype = new TextBuffer();
         TokenReader reader = new TokenReader(body, true);

         while (reader.HasMore() && ((next == null) || (next.StartsWith("(")))) {
            next = reader.Next(false);
         }

         if (next != null)
            TokenReader.ReadToken(next, 0, subtype);

         return subtype.GetText();
      }

     /// <summary>
     /// Handles the untagged status lines of SELECT, EXAMINE, NOOP and IDLE: "* FLAGS ...", "* n
     /// EXISTS", "* n RECENT" and "* OK [UIDVALIDITY n] ...". For the last, the text between
     /// "uidvalidity", found in any case, and the next "]" is trimmed, so "* OK [UIDVALIDITY 42]
     /// ok" gives "42"; without either marker fuidValidity is left as it was.
     /// </summary>
     private void processMailboxStatus()
     {
         TokenReader st = new TokenReader(lastReply);

         st.Next(); //*
         string second = st.Next();
         string third = st.Next();
         if (ByteSegments.EqualsIgnoreCase(second, "FLAGS"))
         {
             fmailboxFlags = third;
         }
         else if (ByteSegments.EqualsIgnoreCase(third, "EXISTS"))
         {
             fmessageCount = ParseIntOrZero(second);
         }
         else if (ByteSegments.EqualsIgnoreCase(third, "RECENT"))
         {
             frecent = ParseIntOrZero(second);
         }
         else if (ByteSegments.EqualsIgnoreCase(second, "OK"))
         {
             int bracketStart = lastReply.ToLower().IndexOf("uidvalidity");
             if (bracketStart == -1)
                 return;
             bracketStart += "uidvalidity".Length;

             int bracketEnd = lastReply.IndexOf("]", bracketStart);
             if (bracketEnd == -1)
                 return;

             fuidValidity = ByteSegments.Slice(lastReply, bracketStart, bracketEnd).Trim();
         }
     }

     private void processListResponse()
     {
         // EXISTS, RECENT and EXPUNGE lines that arrive during a listing update counts and are not
         // taken as mailbox entries.
         if (isStatusUpdate())
             return;

         TokenReader st = new TokenReader(lastReply);

         st.Next(); //*
         st.Next(); //LIST or LSUB
         string attributes = st.Next();
         string delimiter = st.Next();
         // The name is decoded from modified UTF-7 when UTF7MailboxNames is on; attributes and
         // delimiter are passed as their raw tokens.
         string name = decodeMailbox(st.Next());
         OnMailboxList(name, delimiter, attributes);
     }

     //this gets one single address from within the ENVELOPE
     private EnvelopeAddress parseAddress(string data) 
     {
         // Reads an envelope address as name, route, mailbox and host: the route token is skipped
         // and mailbox and host are joined with "@"; the kind is given later by the caller.
         TokenReader st = new TokenReader(data, true);

         string canonicalName = st.Next();
         string name = decodeHeaderValue(canonicalName);

         st.Next();

         string mailbox = st.Next() + "@" + st.Next();
         
         return new EnvelopeAddress(name, mailbox, "", 0);
     }

     private string formatAddressList(string parenLine)
     {
         // NIL and "()" both mean no addresses and give "".
         parenLine = convertNil(parenLine);

         if (parenLine.Length <= 0 || parenLine.Equals("()"))
             return "";

         TokenReader st = new TokenReader(parenLine, true);
         string email = st.Next(false);
         TextBuffer sb = new TextBuffer(this.parseAddress(email).ToHeaderText());
         // Each further address adds ", " and its header text; the loop ends at the first empty
         // token.
         while ((email = st.Next(false)).Length > 0)
             sb.Append(", ").Append(this.parseAddress(email).ToHeaderText());
         return sb.GetText();
     }

     // Take a parenLine of addresses and turn it into a list
     private ObjectList parseAddressList(string parenLine)
     {
         ObjectList idList = new ObjectList();
         // NIL or "()" give an empty list, and the loop ends at the first empty token as in
         // formatAddressList.
         parenLine = convertNil(parenLine);

         if (parenLine.Length <= 0 || parenLine.Equals("()"))
             return idList;

         TokenReader st = new TokenReader(parenLine, true);
         string email = st.Next(false);

         idList.Append(this.parseAddress(email));
         while ((email = st.Next(false)).Length > 0)
         {
             idList.Append(this.parseAddress(email));
         }
         return idList;
     }

     //parses the envelope to extract quite a few fields
     private void parseEnvelope(string line)
     {
         // Reads the envelope fields in order: date, subject, from, sender, reply-to, to, cc, bcc,
         // in-reply-to and message-id. From, sender and reply-to are kept as formatted text, while
         // to, cc and bcc are appended to faddresses with kinds 0, 1 and 2.
         TokenReader se = new TokenReader(line, true);
         fdate = this.convertNil(se.Next());
         fsubject = this.decodeHeaderValue(se.Next());
         ffrom = this.formatAddressList(se.Next(false));
         fsender = this.formatAddressList(se.Next(false));
         freplyTo = this.formatAddressList(se.Next(false));
         ObjectList toList = this.parseAddressList(se.Next(false));
         int i = 0;
         while (i < toList.Size())
         {
             EnvelopeAddress val = (EnvelopeAddress)toList.ItemAt(i);
             val.SetKind(0);
             faddresses.Add((object)val);
             i++;
         }
         ObjectList ccList = this.parseAddressList(se.Next(false));
         i = 0;
         while (i < ccList.Size())
         {
             EnvelopeAddress val = (EnvelopeAddress)ccList.ItemAt(i);
             val.SetKind(1);
             faddresses.Add((object)val);
             i++;
         }
         ObjectList bccList = this.parseAddressList(se.Next(false));
         i = 0;
         while (i < bccList.Size())
         {
             EnvelopeAddress val = (EnvelopeAddress)bccList.ItemAt(i);
             val.SetKind(2);
             faddresses.Add((object)val);
             i++;
         }
         finReplyTo = this.convertNil(se.Next());
         fmessageId = convertNil(se.Next());
     }

      private bool isStatusUpdate()
      {
          // Passing "" means only EXISTS, RECENT and EXPUNGE count as status lines.
          return this.isStatusUpdate("");
      }

      //Untagged EXISTS, RECENT and EXPUNGE responses, and those listed in ignored, are not part of the command's own result.
      private bool isStatusUpdate(string ignored)
      {
        // Reads the second and third tokens of the untagged line; EXISTS and RECENT also update
        // the counters. A word found inside ignored counts as well, so with "FETCH" a line "* 3
        // FETCH (...)" is not taken as the search result.
        TokenReader mr = new TokenReader(lastReply);
        mr.Next();
        string number = mr.Next();
        string derivedEvent = mr.Next();

        if (ByteSegments.EqualsIgnoreCase(derivedEvent, "EXISTS"))
        {
            fmessageCount = ParseIntOrZero(number);
            return true;
        }
        if (ByteSegments.EqualsIgnoreCase(derivedEvent, "RECENT"))
        {
            frecent = ParseIntOrZero(number);
            return true;
        }
        if (ByteSegments.EqualsIgnoreCase(derivedEvent, "EXPUNGE"))
            return true;

        if (!ByteSegments.IsEmpty(ignored))
        {
            if (ignored.IndexOf(derivedEvent) >= 0)
                return true;
        }
        return false;
      }

      private void parseBodyStructure(string body)
      {
          // A leading parenthesized token marks a multipart message: the content type becomes
          // "multipart/" plus the subtype, and the children are parsed with part ids 1, 2, and so
          // on. Otherwise it reads type/subtype, the charset parameter, skips id and description,
          // then reads encoding and size; that path adds no part entry.
          TokenReader reader = new TokenReader(body, true);
          // Cleared first so parts from the previous message are not mixed in.
          fmessageParts.Clear();
          string first = reader.Next(false);
          if (first.StartsWith("("))
          {
              string subtype = this.getMultipartSubtype(body);
              fcontentType = "multipart/" + subtype;
              int partNumber = 1;
              while (first.StartsWith("("))
              {
                  parseBodyPart(first, "" + partNumber++, subtype);
                  first = reader.Next(false);
              }
          }
          else
          {
              fcontentType = first + "/" + reader.Next();
              fbodyCharset = getParameterValue(reader.Next(), "CHARSET");
              reader.Next();
              reader.Next();
              fbodyEncoding = reader.Next();
              first = reader.Next();
              fsize = fsizeLong = ParseLongOrZero(first);
          }
      }

      /// <summary>
      /// Parses one part. Nested multipart children get ids of the form prefix.index, so child 1 of
      /// part 2 is "2.1". A leaf part's type is lowercased and its parameters, content id, encoding
      /// and size are read in order, then its file name and disposition. An empty parent id gives
      /// bare indexes.
      /// </summary>
      private void parseBodyPart(string part, string partId, string multipartType)
      {
          TokenReader reader = new TokenReader(part, true);
          string first = reader.Next(false);
          if (first.StartsWith("("))
          {
              string subtype = this.getMultipartSubtype(part);
              int index = 1;
              while (first.StartsWith("("))
              {
                  string prefix = partId.Length != 0 ? partId + "." : partId;
                  parseBodyPart(first, prefix + index++, subtype);
                  first = reader.Next(false);
              }
          }
          else
          {
              string contentType = first.ToLower() + '/' + reader.Next().ToLower();
              string parameters = reader.Next();
              string contentId = convertNil(reader.Next());
              reader.Next();
              string encoding = reader.Next();
              long size = ParseLongOrZero(reader.Next());
              string disposition = "";
              // For an attached message, the envelope, line count and MD5 are skipped and the
              // inner structure is read, then the part is reported before its contents.
              if (ByteSegments.EqualsIgnoreCase(contentType, "message/rfc822"))
              {
                  reader.Next();
                  string innerBody = reader.Next(false);
                  reader.Next();
                  if (reader.HasMore()) reader.Next();
                  if (reader.HasMore()) disposition = convertNil(reader.Next());
                  OnMessagePart(partId, size, contentType, "", encoding, parameters, multipartType, contentId, disposition);
                  if (innerBody.Length == 0)
                      return;
                  string innerId;
                  // An inner multipart, seen by "(" as its second character, puts its children
                  // under this id, such as 3.1 and 3.2; an inner single part becomes id.1.
                  if (innerBody.Length <= 1 || innerBody[1] == '(')
                      innerId = partId;
                  else
                      innerId = partId + ".1";
                  parseBodyPart(innerBody, innerId, "");
              }
              else
              {
                  string parameterList = "";
                  try
                  {
                      // Drops the first and last characters, the list parentheses; if the slice
                      // fails, the list stays empty.
                      parameterList = ByteSegments.Slice(parameters, 1, parameters.Length - 1);
                  }
                  catch (Exception) { }
                  // Text parts carry a line count after the size, which is skipped here.
                  if (contentType.StartsWith("text/")) reader.Next();
                  if (reader.HasMore()) reader.Next();
                  if (reader.HasMore()) disposition = convertNil(reader.Next());
                  string fileName = getParameterValue(parameterList, "NAME");
                  // The disposition's filename is used when the NAME parameter is turned off, or
                  // when there is no NAME and a disposition is present.
                  if (!fuseAttachmentNameParam || fileName.Length == 0 && disposition.Length > 0)
                  {
                      string dispositionName = "";
                      bool extended = false;
                      // The first pass looks for FILENAME and a second pass for FILENAME*, whose
                      // value is percent-decoded when AutoDecodeHeaders is on; the loop ends after
                      // at most two passes.
                      while (true)
                      {
                          TokenReader dispositionReader = new TokenReader(disposition, true);
                          // Each token of the disposition is tried as a parameter list until one
                          // yields a name; the disposition type itself has no value and yields "".
                          while (dispositionReader.HasMore() && dispositionName.Length == 0)
                              dispositionName = getParameterValue(dispositionReader.Next(), "FILENAME" + (extended ? "*" : ""));
                          if (dispositionName.Length > 0)
                          {
                              if (extended && fautoDecodeHeaders)
                                  dispositionName = decodeExtendedValue(dispositionName);
                              break;
                          }
                          if (extended)
                              break;
                          extended = true;
                      }
                      if (dispositionName.Length > 0)
                          fileName = dispositionName;
                  }
                  OnMessagePart(partId, size, contentType, fileName, encoding, parameters, multipartType, contentId, disposition);
              }
          }
      }

      //Decodes a charset'language'percent-encoded parameter value
      private string decodeExtendedValue(string value)
      {
          // Splits charset'language'value at the first and last quote and percent-decodes the
          // value into bytes, which are then decoded with that charset. For example,
          // "UTF-8''a%20b.txt" gives charset UTF-8 and the text "a b.txt". Without two distinct
          // quotes the charset stays empty and the whole text is decoded.
          if (ByteSegments.IsEmpty(value))
              return value;
          int firstQuote = value.IndexOf("'");
          int lastQuote = value.LastIndexOf("'");
          string charset = "";
          if (firstQuote != lastQuote && firstQuote != -1 && lastQuote != -1)
          {
              charset = ByteSegments.Slice(value, 0, firstQuote);
              value = ByteSegments.Slice(value, lastQuote + 1);
          }
          if (ByteSegments.IsEmpty(value))
              return value;
          // The text is first turned into bytes with the content charset so that bytes without a
          // "%" pass through unchanged.
          byte[] bytes = ByteSegments.Encode(value, codec.GetContentCharset());
          ByteBuffer decoded = new ByteBuffer();
          for (int i = 0; i < bytes.Length; i++)
          {
              byte current = bytes[i];
              if (current == '%' && i + 2 < bytes.Length)
              {
                  // The two hex digits become one byte, masked to 0 to 255, and the loop skips
                  // past them.
                  decoded.AppendByte((byte)(ByteSegments.ParseHex(codec.Decode(bytes, i + 1, 2)) & 255L));
                  i += 2;
              }
              else
              {
                  decoded.AppendByte(current);
              }
          }
          return ByteSegments.Decode(decoded.ToArray(), charset);
      }

      private void processFetchResponse()
      {
          // Lines that are counter updates are absorbed here and not parsed as message data.
          if (isStatusUpdate())
              return;

          TokenReader st = new TokenReader(lastReply);
          st.Next();
          string messageNumber = st.Next();
          st.Next();
          // The reader skips "*" and FETCH; the number between them is the sequence number, and
          // the next parenthesized group is read as the item list.
          TokenReader items = new TokenReader(st.Next(false), true);
          // A part header fetch (action 50) reads only the part's MIME headers and leaves the
          // per-message fields as they are.
          if (fcurrentAction == 50)
          {
              this.processPartMimeHeaders(items);
          }
          else
          {
              // When the requested items include BODY, a FETCH line without it, such as one
              // carrying only FLAGS, is skipped so it does not wipe the message fields.
              if (ffetchOption.Contains("BODY") && !lastReply.Contains("BODY"))
                  return;
              processMessageInfo(messageNumber, items);
          }
      }

      /// <summary>
      /// Looks for the item BODY[part.MIME] of the current part id and takes
      /// Content-Transfer-Encoding and the charset parameter of Content-Type from it; nothing is
      /// taken when part fetching is off.
      /// </summary>
      private void processPartMimeHeaders(TokenReader items)
      {
          string name;
          while ((name = items.Next()).Length > 0)
          {
              string value = items.Next(false);
              if (ffetchPartsEnabled && ByteSegments.EqualsIgnoreCase(name, "BODY[" + fpartId + ".MIME]"))
              {
                  HeaderBlock headers = new HeaderBlock(value);
                  for (int i = 0; i < headers.Count(); i++)
                  {
                      string headerName = headers.GetName(i);
                      if (ByteSegments.EqualsIgnoreCase(headerName, "Content-Transfer-Encoding"))
                      {
                          fpartTransferEncoding = headers.GetValue(i);
                      }
                      else if (ByteSegments.EqualsIgnoreCase(headerName, "Content-Type"))
                      {
                          ObjectList parameters = ContentParameter.ParseParameters(headers.GetValue(i));
                          for (int j = 0; j < parameters.Size(); j++)
                          {
                              ContentParameter parameter = (ContentParameter)parameters.ItemAt(j);
                              if (parameter.MatchesName("charset"))
                                  fpartCharset = parameter.GetValue();
                          }
                      }
                  }
              }
          }
      }

      private void processMimeHeaderResponse()
      {
          // Takes the first BODY item's value, trimmed, as fmimePartHeaders and parses it into the
          // cleared fheaders; with IncludeHeaders it is also written to the output.
          fheaders.Clear();
          TokenReader st = new TokenReader(lastReply);
          st.Next();
          st.Next();
          st.Next();
          TokenReader items = new TokenReader(st.Next(false), true);
          string name;
          while ((name = items.Next()).Length > 0)
          {
              if (name.StartsWith("BODY"))
              {
                  string value = items.Next(false);
                  fmimePartHeaders = value.Trim();
                  parseHeaderLines(fmimePartHeaders);
                  return;
              }
          }
      }

      /// <summary>
      /// Resets every per-message field first so values from the previous message cannot carry
      /// over, then fills them from the item list and reports the message through OnMessageInfo.
      /// Envelope and structure fields stay empty when the item list does not carry them.
      /// </summary>
      private void processMessageInfo(string messageNumber, TokenReader items)
      {
          fuid = messageNumber;
          fsubject = "";
          fcontentType = "";
          fbodyEncoding = "";
          finReplyTo = "";
          fmessageId = "";
          fflags = "";
          ffrom = "";
          fsender = "";
          freplyTo = "";
          fdate = "";
          finternalDate = "";
          fmessageData = new ByteBuffer();
          fmessageCharset = "";
          fgmailMessageId = "";
          fgmailThreadId = "";
          fgmailLabels = "";
          fheaders.Clear();
          fsize = 0;
          // A new list object is used, so a list returned earlier by GetMessageRecipients keeps
          // the previous message's addresses.
          faddresses = new ObjectList();

          string name;
          while ((name = items.Next()).Length > 0)
          {
              string value = items.Next(false);
              if (ByteSegments.EqualsIgnoreCase(name, "UID"))
                  fuid = value;
              else if (ByteSegments.EqualsIgnoreCase(name, "FLAGS"))
                  fflags = convertNil(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "INTERNALDATE"))
                  finternalDate = convertNil(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "RFC822.SIZE"))
                  fsize = fsizeLong = ParseLongOrZero(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "ENVELOPE"))
                  this.parseEnvelope(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "BODY") || ByteSegments.EqualsIgnoreCase(name, "BODYSTRUCTURE"))
                  this.parseBodyStructure(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "X-GM-THRID"))
                  fgmailThreadId = convertNil(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "X-GM-MSGID"))
                  fgmailMessageId = convertNil(value);
              else if (ByteSegments.EqualsIgnoreCase(name, "X-GM-LABELS"))
                  fgmailLabels = decodeMailbox(convertNil(value));
          }
          this.OnMessageInfo(fuid, fsubject, fdate, ffrom, fflags, fsize, fgmailMessageId, fgmailThreadId, fgmailLabels);
      }

      private void processHeaderResponse()
      {
          // Lines that are counter updates are absorbed here and do not clear the headers.
          if (isStatusUpdate())
              return;

          fheaders.Clear();
          TokenReader st = new TokenReader(lastReply);
          st.Next();
          st.Next();
          st.Next();
          st = new TokenReader(st.Next(false), true);

          string name;
          // Item names are upper-cased, so UID and the BODY or RFC822 prefixes match in any case;
          // the loop ends at the first empty name.
          while ((name = st.Next().ToUpper()).Length > 0)
          {
              string value = st.Next(false);
              if (name.Equals("UID"))
              {
                  fuid = value;
              }
              else if (name.StartsWith("BODY") || name.StartsWith("RFC822"))
              {
                  this.parseHeaderLines(value.Trim());
              }
          }
      }

      /// <summary>
      /// Unfolds the header text, splits it at CRLF and turns each line into a field and a decoded
      /// value. With IncludeHeaders and an output, each line is also written with CRLF and counted
      /// in transfer progress, and a blank line ends the block. A line that starts with whitespace
      /// or has no colon gets an empty field, which addHeaderLine treats as a continuation of the
      /// last header.
      /// </summary>
      private void parseHeaderLines(string headerText)
      {
          int sofarCount = 0;
          if (fincludeHeaders && HasOutput())
          {
              transferProgress[1].total = headerText.Length + 4;
              OnStartTransfer(1);
          }
          string unfolded = HeaderBlock.Unfold(headerText);
          string[] lines = ByteSegments.Split(unfolded, "\r\n");

          for (int j = 0; j < lines.Length; j++)
          {
              if (fincludeHeaders && HasOutput())
              {
                  try {
                     WriteOutput(ByteSegments.Encode(lines[j], codec.GetContentCharset()), ClientContext.CrLf);
                  } catch (EngineException ge) {
                     ReportException((Exception)ge);
                     this.ReportError(ge);
                  }
                  // Each line counts its own length plus 2 for the CRLF written after it.
                  sofarCount += (lines[j].Length + 2);
                  OnTransfer(1, sofarCount, lines[j] + "\r\n");
              }

              // First parse field and value.
              string field = "";
              string line = lines[j];

              if ((char.IsWhiteSpace(lines[j][0])) == false)
              {
                  int colpos = lines[j].IndexOf(":");

                  if (colpos > 0)
                  {
                      field = ByteSegments.Slice(line, 0, colpos);
                      line = ByteSegments.Slice(line, colpos + 1);
                  }
                  else if ((colpos == 0) && (fignoreEmptyHeaderFields))
                  {
                      field = ByteSegments.Slice(line, colpos + 1).Trim();
                      line = "";
                  }
              }
              string value = decodeHeaderValue(line);

              // The last argument tells addHeaderLine whether decoding left the text unchanged.
              addHeaderLine(field, value, (value.Equals(line)));
          }
          if (fincludeHeaders && HasOutput())
          {
              try {
                 // Writes the blank line that ends a header block, so a body written next is
                 // separated from the headers.
                 WriteOutput(ClientContext.EmptyBytes, ClientContext.CrLf);
              } catch (EngineException ge) {
                  ReportException((Exception)ge);
                  this.ReportError(ge);
              }
              sofarCount += 2;
              OnTransfer(1, sofarCount, "\r\n");
              OnEndTransfer(1);
          }
      }

      /// <summary>
      /// Format 1 is base64 through FromBase64; every other format, here 2 for quoted-printable,
      /// goes through fencoder in non-strict mode, and a decoding failure gives empty bytes so the
      /// line is dropped and the fetch goes on.
      /// </summary>
      private byte[] getDecodedData(int encoding, string line)
      {
          if (encoding == 1)
          {
              return ByteSegments.FromBase64(line);
          }
          else
          {
             fencoder.SetStrict(false);
             fencoder.SetEncoded(codec.Encode(line));
             fencoder.SetFormat(encoding);
              try
              {
                  fencoder.Decode();
              } catch (EngineException) {
                 return ClientContext.EmptyBytes;
              }

              return fencoder.GetDecoded();
          }
      }

      //Decodes one line of a fetched body and passes it on to the output or the message buffer.
      private void writeBodyLine(string line, int messageSofarCount)
      {
      byte[] data = null;
      bool crlf = true;
      try{
          string encoding = "";

          if (ffetchPartsEnabled)
          {
              if (fcurrentAction == 21)
                  encoding = fbodyEncoding;
              else
                  encoding = fpartTransferEncoding;
          }

          if ((encoding != null) && (encoding.Length > 0))
          {
              if (ByteSegments.EqualsIgnoreCase(encoding, "quoted-printable"))
              {
                  data = getDecodedData(2, line);
                  // A quoted-printable line ending in "=" is a soft break, so no CRLF is added and
                  // the next line continues it.
                  crlf = !line.EndsWith("=");
              }
              else if (ByteSegments.EqualsIgnoreCase(encoding, "base64"))
              {
                  data = getDecodedData(1, line);
                  // Base64 lines carry no line structure of their own, so their decoded bytes are
                  // joined with nothing between them.
                  crlf = false;
              }
              else if (!(ByteSegments.EqualsIgnoreCase(encoding, "7bit") || ByteSegments.EqualsIgnoreCase(encoding, "8bit") || ByteSegments.EqualsIgnoreCase(encoding, "binary")))
              {
                  FireError(317, "Unknown content encoding \"" + encoding + "\".");
              }
          }
      }
      catch (EngineException ge) {
          // Any EngineException raised while choosing or decoding is reported, and the line is
          // neither written nor counted.
          this.ReportError(ge);
          ReportException((Exception)ge);
          return;
      }

      if (data == null)
      {
          // Lines without a transfer encoding, or with 7bit, 8bit or binary, are passed on
          // re-encoded with the session codec.
          data = codec.Encode(line);
      }

      if (crlf)
      {
          byte[] bytes = new byte[data.Length + 2];
          ArrayCopier.Copy(data, 0, bytes, 0, data.Length);
          ArrayCopier.Copy(ClientContext.CrLf, 0, bytes, data.Length, 2);
          data = bytes;
          line += "\r\n";
      }

      if (HasOutput())
      {
         try {
            WriteOutput(data, ClientContext.EmptyBytes);
         } catch (EngineException ge) {
            ReportException((Exception)ge);
            this.ReportError(ge);
         }
      }
      //else accumulate data in memory
      else
      {
         fmessageData.Append(data);
      }

      OnTransfer(1, messageSofarCount, line);
   }

      /// <summary>
      /// Writes a fetched body. For a literal {n} it reads raw lines until n characters are
      /// counted, each counted with 2 more for its CRLF, and cuts the line that runs past the end.
      /// For example, with {12} the lines "hello" and "world)" give counts 7 and then 13, so the
      /// second is cut to "world" and the ")" after the literal is dropped.
      /// </summary>
      private void processBodyResponse()
      {
         if (isStatusUpdate())
            return;

         int literalLength = -1;
         int messageSofarCount = 0;

         //Check to see if we have a literal to retrieve
         if (lastReply.EndsWith("}"))
         {
            literalLength = int.Parse(ByteSegments.Slice(lastReply, lastReply.LastIndexOf("{") + 1, lastReply.Length - 1));
         }
         else
         {
            // Without a literal, parentheses are counted outside quoted strings, and a backslash
            // inside quotes skips the next character.
            int depth = 0;
            bool inQuotes = false;
            for (int i = 0; i < lastReply.Length; i++)
            {
               char current = lastReply[i];

               if (current == '\"')
                  inQuotes = !inQuotes;
               else if (inQuotes && (current == '\\'))
                  i++;
               else if (current == '(')
                  depth++;
               else if (current == ')')
                  depth--;
            }

            TokenReader x = new TokenReader(lastReply);
            string rest = x.LastToken();
            // When the parentheses balance, the last token is taken as the body only if it was a
            // quoted string; otherwise the line has no body and nothing is written. A line whose
            // parentheses do not balance is written as it stands.
            if (depth == 0)
            {
               if (ByteSegments.IsEmpty(rest))
                  return;
               int position = lastReply.LastIndexOf(rest);
               if (position > 0 && lastReply[position - 1] == '"')
                  lastReply = rest;
               else
                  return;
            }
         }

         fmessageData = new ByteBuffer();
         // When IncludeHeaders is on, the caller has already opened the file and written the
         // headers to it, so it is opened here only in the other case.
         if (HasOutput() && !fincludeHeaders)
         {
            try
            {
               if (localFile.Length != 0)
                  OpenLocalFile(0L);
            }
            catch (EngineException gke)
            {
               ReportException((Exception)gke);
               this.ReportError(gke);
            }
         }
         // For an inline body the total stays -1.
         transferProgress[1].total = literalLength;
         OnStartTransfer(1);
         
         if (literalLength < 0)
         {
             writeBodyLine(lastReply, messageSofarCount);
         }
         else
         {
            while (messageSofarCount < literalLength)
            {
               ReadResponseBody();

               if (messageSofarCount + lastReply.Length > literalLength)
               {
                  lastReply = ByteSegments.Slice(lastReply, 0, literalLength - messageSofarCount);
               }

               messageSofarCount += (lastReply.Length + 2);
               writeBodyLine(lastReply, messageSofarCount);
            }
         }

         OnEndTransfer(1);
         // A whole-text fetch uses the single-part charset from the body structure, and a part
         // fetch with part fetching on uses the charset from the part's MIME headers; otherwise
         // GetMessageBody falls back to the codec.
         if ((fcurrentAction == 21) && (fbodyCharset.Length > 0))
         {
            fmessageCharset = fbodyCharset;
         }
         else if (ffetchPartsEnabled && fpartCharset.Length > 0)
         {
            fmessageCharset = fpartCharset;
         }
         else
         {
            fmessageCharset = "";
         }
    }

    private void processAclResponse()
    {
        if (isStatusUpdate())
            return;

        // Reads "* ACL mailbox id rights id rights ..." and reports each identifier and rights
        // pair for the decoded mailbox.
        TokenReader s = new TokenReader(lastReply);

        s.Next();
        s.Next();
        string mailbox = decodeMailbox(s.Next());
        string identifier = "";
        string rights = "";

        while (s.HasMore())
        {
            identifier = s.Next();
            rights = s.Next();
            OnMailboxAcl(mailbox, identifier, rights);
        }
    }

    /// <summary>
    /// Sends one line of a SASL exchange; with checkOk the reply must begin with the current tag
    /// and " OK ", so with tag 5 it must begin "5 OK ", and anything else throws.
    /// </summary>
    private void sendLine(string line, bool checkOk)
    {
        LogTrail(0, line);
        SendAndReceive(line, "\r\n");
        LogTrail(1, lastReply);
        if (checkOk && !lastReply.StartsWith("" + ftagCounter + " OK "))
        {
            throw new EngineException(311, "IMAP protocol error. " + lastReply + ".");
        }
    }

    #region Command String Methods
    /// <summary>
    /// Builds "tag command arg1 arg2 {n}", with empty arguments sent as "" and n the byte length of
    /// the literal in the codec's encoding. With a literal it waits for the server's reply and then
    /// sends the literal and a CRLF. The loop then handles each reply: untagged lines go to the
    /// parser for the current action, tagged OK returns and any other tagged reply throws.
    /// </summary>
    private void sendIMAPCommand(string command, string arg1, string arg2, string literal)
    {
        TextBuffer sb = new TextBuffer();
        // The counter is raised before use, so the third command of a session gets the tag "3".
        string tag = ByteSegments.IntToString(ftagCounter = ftagCounter + 1);
        sb.Append(tag).Append(' ');
        sb.Append(command);
        if (arg1 != null)
            sb.Append(" ").Append(arg1.Length > 0 ? arg1 : "\"\"");
        if (arg2 != null)
            sb.Append(" ").Append(arg2.Length > 0 ? arg2 : "\"\"");
        if (literal != null)
        {
            int literalLength = codec.Encode(literal).Length;
            sb.Append(" {").Append((object)literalLength).Append("}");
        }
        string commandLine = sb.GetText();
        LogTrail(0, commandLine);
        SendAndReceive(commandLine, "\r\n");
        if (literal != null)
        {
            LogTrail(1, lastReply);
            LogTrail(0, literal);
            Send(literal);
            Send(ClientContext.CrLf);
        }

        while (true)
        {
            LogTrail(1, lastReply);
            if (lastReply.StartsWith("*"))
            {
                // During a SORT, the line is kept as the search result while a search runs; for
                // other actions "* SORT 3 1 2" becomes the message set "3,1,2".
                if (fresponseMode == 30)
                {
                    //SORT response
                    if (fcurrentAction == 9)
                        fsearchResponse = lastReply;
                    else
                        SetMessageSet(lastReply.StartsWith("* SORT ") ? ByteSegments.Slice(lastReply, 7).Replace(' ', ',') : "");
                }
                else
                {
                    switch (fcurrentAction)
                    {
                        case 1:
                        case 4:
                        case 5:
                        case 52:
                            processMailboxStatus();
                            break;
                        case 9:
                            // In the fetch phase of a search (mode 29) the lines are message data;
                            // before that, the SEARCH line is kept unless it is a counter or FETCH
                            // line.
                            if (fresponseMode == 29)
                                processFetchResponse();
                            else if (!this.isStatusUpdate("FETCH"))
                                fsearchResponse = lastReply;
                            break;
                        case 15:
                        case 16:
                            processListResponse();
                            break;
                        case 19:
                        case 50:
                            processFetchResponse();
                            break;
                        case 20:
                            processHeaderResponse();
                            break;
                        case 21:
                        case 22:
                            processBodyResponse();
                            break;
                        case 31:
                            processAclResponse();
                            break;
                        case 51:
                            processMimeHeaderResponse();
                            break;
                    }
                }
            }
            else if (lastReply.StartsWith("+"))  //This is a continuation request
            {
                // A continuation ends the call only while connecting, leaving the challenge in
                // lastReply for the SASL step; for other actions, such as APPEND or IDLE, the loop
                // reads on.
                if (fcurrentAction == 2)
                    return;
            }
            else if (lastReply.StartsWith(tag))
            {
                if (lastReply.StartsWith(tag + " OK "))
                    return;

                throw new EngineException(311, "IMAP protocol error. " + lastReply + ".");
            }

            //get next line
            ReadResponseBody();
        }
    }

    private void sendIMAPCommand(string command)
    {
        sendIMAPCommand(command, null, null, null);
    }
    private void sendIMAPCommand(string command, string arg1)
    {
        sendIMAPCommand(command, arg1, null, null);
    }

    private void sendIMAPCommand(string command, string arg1, string arg2)
    {
        sendIMAPCommand(command, arg1, arg2, null);
    }
    #endregion

    /// <summary>
    /// Throws until a SELECT or EXAMINE on the current connection has completed.
    /// </summary>
    internal void RequireSelected()
    {
        if (!fmailboxSelected)
        {
            throw new EngineException(314, "Please select a mailbox first.");
        }
    }

    private void validateMessageSet()
    {
         // Runs the SORT first when sort criteria are set, which can replace fmessageSet with the
         // sorted id list, then requires a non-empty set.
         applySortCriteria();
            if (fmessageSet.Length == 0)
            {
               throw new EngineException(315, "MessageSet cannot be empty for this Action.");
            }
    }

    /// <summary>
    /// Wraps a term not already parenthesized, so "\Seen" becomes "(\Seen)" and "" becomes "()".
    /// </summary>
    private string padParens(string term)
    {
        if (term.StartsWith("("))
            return term;
        else
            return "(" + term + ")";
    }

    /// <summary>
    /// With AlwaysReturnUIDs, adds UID before the closing parenthesis unless the option already
    /// mentions UID; the default option becomes "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE
    /// BODYSTRUCTURE UID)".
    /// </summary>
    private string getFetchOption()
    {
        if (!falwaysReturnUids)
            return ffetchOption;

        if (ffetchOption.IndexOf("UID") != -1)
            return ffetchOption;

        string option = ffetchOption;
        if (option.EndsWith(")"))
            option = ByteSegments.Slice(option, 0, option.Length - 1);
        option += " UID)";

        return option;
    }

    /// <summary>
    /// A running IDLE leaves fcurrentAction at 52, so this returns false while idling.
    /// </summary>
    public bool IsIdle()
    {
        return fcurrentAction == 0;
    }

    /// <summary>
    /// Runs an action with an empty part id; id 0 interrupts the running action instead.
    /// </summary>
    public void RunCommand(int aid)
    {
        runAction(aid);
    }

	internal override void ResetMode() {
		// Mode 3 matches none of the start modes handled by the connect action, so neither TLS
		// path runs.
		sslStartMode = 3;
	}    

    private void runAction(int aid)
    {
        performAction(aid, "");
    }

	/// <summary>
	/// Runs one action: under syncRoot it rejects a second action, except that during IDLE it sends
	/// DONE and returns, then reconnects if needed and records the action. The switch sends the
	/// protocol commands, and the finally block clears the action, rethrows any pending error and
	/// closes the output after body fetches.
	/// </summary>
	private void performAction(int aid, string partId) {
        // An interrupt runs without taking syncRoot, so it can reach an action in progress.
        if (aid == 0)
        {
            Interrupt();
            return;
        }

        lock (syncRoot)
        {
            if ((fcurrentAction != 0) && (aid != 0) && (fcurrentAction != 52))
            {
                throw new EngineException(312, "Busy performing current action.");
            }

            // The requested action does not run: only DONE is sent, and the IDLE call then reads
            // the tagged OK and finishes.
            if (fcurrentAction == 52)
            {
                Send("DONE\r\n");
                LogTrail(0, "DONE");
                return;
            }

            base.BeginAction();

            // The nested connect passes the busy check because fcurrentAction is still 0, and its
            // finally block resets it before this action records its own id.
            if (!IsConnected() && aid != 2 && aid != 3)
            {
                //in case we got disconnected, and we are not connecting or logging out.
                runAction(2);
            }

            fcurrentAction = aid;
            fresponseMode = 0;
        }
        try
        {
            string uid = "";
            string command;
            switch (aid)
            {
                case 1:
                    sendIMAPCommand("NOOP");
                    break;
                case 52:
                    // IDLE runs with no timeout; the action is ended before sending so another
                    // call can get through to the DONE branch, and the timeout and owner thread
                    // are restored afterwards.
                    int previousTimeout = GetTimeout();
                    SetConnectionTimeout(0);
                    Thread previousThread = ownerThread;
                    EndAction();
                    try
                    {
                        sendIMAPCommand("IDLE");
                    }
                    finally
                    {
                        SetConnectionTimeout(previousTimeout);
                        SetOwnerThread(previousThread);
                    }
                    break;

                case 2:
                    // The connection steps run only when not connected, but authentication below
                    // runs in both cases.
                    if (!IsConnected())
                    {
                        LogTrail(2, "Connecting to IMAP server.");
                        fmailboxSelected = false;

                        OpenConnection();

                        bool greetingRead = false;
                        bool startTls = false;
                        // Start mode 0 uses STARTTLS on port 143 and TLS right after connecting on
                        // other ports, mode 1 always uses TLS right after connecting, mode 2
                        // always uses STARTTLS, and other modes use neither.
                        switch (base.GetSslStartMode())
                        {
                            case 0:
                                if (GetRemotePort() == 143)
                                    startTls = true;
                                else
                                    StartTls();
                                break;
                            case 1:
                                StartTls();
                                break;
                            case 2:
                                startTls = true;
                                break;
                        }

                        if (startTls)
                        {
                            // With STARTTLS the plain greeting must be read before the STARTTLS
                            // command, and it is not read again after TLS starts.
                            ReadResponseBody();
                            greetingRead = true;
                            LogTrail(1, lastReply);
                            sendIMAPCommand("STARTTLS");
                            StartTls();
                        }

                        if (!greetingRead)
                        {
                            ReadResponseBody();
                            LogTrail(1, lastReply);
                        }
                    }
                    switch (authMechanism)
                    {
                        case 0:
                            //login
                            sendIMAPCommand("LOGIN", TokenReader.ToAString(fuser, true), TokenReader.ToAString(fpassword, false));
                            break;
                        case 1:
                            //cram md5
                            sendIMAPCommand("AUTHENTICATE CRAM-MD5");
                            // The challenge is the text after the first space of the "+"
                            // continuation; the computed response is sent on its own line and must
                            // be answered with a tagged OK.
                            string cramMd5Challenge = ByteSegments.Slice(lastReply, lastReply.IndexOf(" ") + 1);
                            string cramMd5Response = ByteSegments.Latin1String(CramMd5Response(ByteSegments.Latin1Bytes(cramMd5Challenge), fuser, fpassword));
                            sendLine(cramMd5Response, true);
                            break;
                        case 2:
                            //NTLM
                            sendIMAPCommand("AUTHENTICATE NTLM");
                            // Two NTLM messages are sent: the first with no challenge, and the
                            // second built from the server's reply to it.
                            sendLine(this.GetSaslToken("NTLM", fuser, fpassword, GetRemoteHost(), ""), false);
                            sendLine(this.GetSaslToken("NTLM", fuser, fpassword, GetRemoteHost(), ByteSegments.Slice(lastReply, lastReply.IndexOf(" "))), true);
                            break;
                        case 3:
                        case 4:
                            //plain
                            sendIMAPCommand("AUTHENTICATE PLAIN");
                            PlainAuth pac = new PlainAuth();
                            pac.SetVariant(1);
                            // The credential is built from user, password and the authorization
                            // identity.
                            sendLine(pac.BuildCredential(fuser, fpassword, fauthorizationIdentity), true);
                            break;

                        case 7:
                            BearerAuth gaa = new BearerAuth();
                            gaa.SetVariant(1);
                            // The credential goes as an initial response on the command line. A "+
                            // " reply carries base64 error details, which are decoded; an empty
                            // line then ends the exchange and an error with the details is thrown.
                            sendIMAPCommand("AUTHENTICATE XOAUTH2", gaa.BuildCredential(fuser, fpassword, fauthorizationIdentity));

                            if (lastReply.StartsWith("+ "))
                            {
                                string credsRetVal = ByteSegments.Slice(lastReply, 2);
                                credsRetVal = credsRetVal.Trim();
                                credsRetVal = ByteSegments.Latin1String(ByteSegments.FromBase64(credsRetVal));

                                sendLine("\r\n", false); //final response

                                throw new EngineException(311, "IMAP protocol error.  Invalid SASL XOAUTH2 credentials. " + credsRetVal + ".");
                            }
                            break;

                        case 5:
                            //DIGEST-MD5
                            DigestAuth daa = new DigestAuth();
                            daa.SetVariant(1);
                            // The digest URI is "imap/" plus the server name, and the challenge is
                            // the text after the first space of the continuation.
                            daa.SetUri("imap/" + GetMailServer());

                            sendIMAPCommand("AUTHENTICATE DIGEST-MD5");
                            daa.ParseChallenge(ByteSegments.Slice(lastReply, lastReply.IndexOf(" ") + 1));

                            string digestCredential = daa.BuildCredential(fuser, fpassword, fauthorizationIdentity);
                            // Line breaks are removed from the credential so it goes out as one
                            // line; the empty line after it completes the exchange.
                            sendLine(digestCredential.Replace("\r\n", ""), false);
                            sendLine("", true);
                            break;

                        case 6:
                            //GSSAPI
                            sendIMAPCommand("AUTHENTICATE GSSAPI");

                            string service = GetServicePrincipal();

                            // Without a configured principal, "IMAP4/" plus the remote host is
                            // used.
                            if (service == null || service.Length == 0)
                                service = "IMAP4/" + GetRemoteHost();

                            sendLine(this.GetSaslToken("Kerberos", fuser, fpassword, service, ""), false);
                            sendLine(KerberosResponse(ByteSegments.Slice(lastReply, lastReply.IndexOf(" ") + 1), fuser), true);
                            break;
                    }
                    break;
                case 3:
                    //logout
                    if (IsConnected())
                    {
                        sendIMAPCommand("LOGOUT");
                        LogTrail(2, "Forcing disconnection from IMAP server.");
                        CloseConnection(false);
                    }
                    break;
                case 4:
                    //select mailbox
                    fmailboxFlags = "";
                    frecent = fmessageCount = 0;
                    fuidValidity = "";
                    sendIMAPCommand("SELECT", quoteMailbox(fmailbox));
                    // Set only after the tagged OK, because a failed SELECT throws before reaching
                    // this line.
                    fmailboxSelected = true;
                    break;
                case 5:
                    //examine mailbox
                    fmailboxFlags = "";
                    frecent = fmessageCount = 0;
                    sendIMAPCommand("EXAMINE", quoteMailbox(fmailbox));
                    fmailboxSelected = true;
                    break;
                case 6:
                    sendIMAPCommand("CREATE", quoteMailbox(fmailbox));
                    break;
                case 7:
                    sendIMAPCommand("DELETE", quoteMailbox(fmailbox));
                    break;
                case 8:
                    sendIMAPCommand("RENAME", quoteMailbox(fmailbox), quoteMailbox(fnewMailboxName));
                    break;
                case 9:
                    //search mailbox
                    RequireSelected();

                    fsearchResponse = "";
                    fmessageInfos.Clear();
                    string searchCmd = "";
                    string searchCriteria = fsearchCriteria;
                    if (fsortCriteria.Length > 0)
                    {
                        string charset = GetCharset();
                        if (charset.Length == 0)
                            charset = "UTF-8";

                        searchCmd = "SORT (" + fsortCriteria + ") " + charset;
                        if (searchCriteria.Length == 0)
                        {
                            searchCriteria = "ALL";
                        }
                    }
                    else
                    {
                        searchCmd = "SEARCH";
                        searchCriteria = TransformCriteria(searchCriteria);
                    }

                    if (fuseUid || falwaysReturnUids)
                    {
                        searchCmd = "UID " + searchCmd;
                    }

                    sendIMAPCommand(searchCmd, searchCriteria);

                    TokenReader splitVals;
                    // Ids-only mode clears the per-message fields and reports each id with empty
                    // details; fuid is cleared afterwards.
                    if (fskipFetchAfterSearch)
                    {
                        fgmailLabels = fgmailThreadId = fgmailMessageId = finternalDate = fdate = freplyTo = fsender = ffrom = fflags = fmessageId = finReplyTo = fuid = fbodyEncoding = fcontentType = fsubject = "";
                        this.SetMessageBody("");
                        fsize = 0;
                        fheaders.Clear();
                        faddresses.Clear();
                        splitVals = new TokenReader(fsearchResponse);
                        // These two calls skip "*" and the SEARCH or SORT keyword, leaving only
                        // the ids.
                        splitVals.Next();
                        splitVals.Next();
                        while ((uid = splitVals.Next()).Length > 0)
                        {
                            fuid = uid;
                            this.OnMessageInfo(fuid, "", "", "", "", 0, "", "", "");
                        }
                        fuid = "";
                    }
                    else
                    {
                        splitVals = new TokenReader(fsearchResponse);
                        splitVals.Next();
                        splitVals.Next();
                        // Mode 29 sends the untagged FETCH replies to processFetchResponse; one
                        // FETCH with ffetchOption is sent for each id, in the order the server
                        // listed them.
                        fresponseMode = 29;

                        string fetchCommand = (fuseUid || falwaysReturnUids) ? "UID FETCH" : "FETCH";
                        while ((uid = splitVals.Next()).Length > 0)
                        {
                            sendIMAPCommand(fetchCommand, uid, ffetchOption);
                        }
                    }
                    break;
                case 10:
                    //append message
                    RequireSelected();

                    // With headers set, the message is the folded headers, a blank line and the
                    // body; otherwise it is the body alone.
                    string message = (fheaders.Size() > 0 ? BuildHeaderText(true) + "\r\n" : "") + GetMessageBody();

                    string appendArgs = null;

                    if (fflags != null && fflags.Length > 0)
                    {
                        appendArgs = padParens(fflags);
                    }

                    // The date is wrapped in quotes unless it already has them, and it follows the
                    // flag list after a space, giving for example (\Seen) "date text".
                    if (fappendToMailboxDateTime != null && fappendToMailboxDateTime.Length > 0)
                    {
                        if (appendArgs != null && appendArgs.Length > 0)
                            appendArgs += " ";
                        else
                            appendArgs = "";

                        if (!fappendToMailboxDateTime.StartsWith("\""))
                            appendArgs += "\"";
                        appendArgs += fappendToMailboxDateTime;

                        if (!fappendToMailboxDateTime.EndsWith("\""))
                            appendArgs += "\"";
                    }
                    sendIMAPCommand("APPEND", quoteMailbox(fmailbox), appendArgs, message);

                    break;

                case 11:
                    //copy message
                    RequireSelected();
                    validateMessageSet();

                    sendIMAPCommand(fuseUid ? "UID COPY" : "COPY", fmessageSet, quoteMailbox(fmailbox));

                    break;

                case 26:
                    //move message
                    RequireSelected();
                    validateMessageSet();

                    // A move is a COPY followed by a STORE of \Deleted on the same set; no EXPUNGE
                    // is sent.
                    sendIMAPCommand(fuseUid ? "UID COPY" : "COPY", fmessageSet, quoteMailbox(fmailbox));
                    sendIMAPCommand(fuseUid ? "UID STORE" : "STORE", fmessageSet, "+FLAGS (\\Deleted)");

                    break;

                case 27:
                    //mark messages deleted
                    RequireSelected();
                    validateMessageSet();

                    sendIMAPCommand(fuseUid ? "UID STORE" : "STORE", fmessageSet, "+FLAGS (\\Deleted)");

                    break;

                case 12:
                    RequireSelected();

                    sendIMAPCommand("CHECK");
                    break;

                case 13:
                    RequireSelected();

                    sendIMAPCommand("EXPUNGE");
                    break;
                case 14:
                    RequireSelected();

                    sendIMAPCommand("CLOSE");
                    break;
                case 15:
                    fmailboxes.Clear();
                    sendIMAPCommand("LIST \"\"", quoteMailbox(fmailbox));
                    break;
                case 16:
                    fmailboxes.Clear();
                    sendIMAPCommand("LSUB \"\"", quoteMailbox(fmailbox));
                    break;
                case 17:
                    sendIMAPCommand("SUBSCRIBE", quoteMailbox(fmailbox));
                    break;
                case 18:
                    sendIMAPCommand("UNSUBSCRIBE", quoteMailbox(fmailbox));
                    break;
                case 19:
                    // Infos are cleared before the checks, so a failed fetch still leaves the list
                    // empty.
                    fmessageInfos.Clear();
                    RequireSelected();
                    validateMessageSet();

                    command = getFetchOption();
                    sendIMAPCommand(fuseUid ? "UID FETCH" : "FETCH", fmessageSet, command);
                    break;
                case 20:
                    RequireSelected();
                    validateMessageSet();

                    command = (fpeek) ? "BODY.PEEK[HEADER]" : "RFC822.HEADER";

                    if (falwaysReturnUids)
                    {
                        // With AlwaysReturnUIDs the item becomes a list, such as
                        // "(BODY.PEEK[HEADER] UID)", so each reply also carries the UID.
                        command = "(" + command + " UID)";
                    }
                    sendIMAPCommand(fuseUid ? "UID FETCH" : "FETCH", fmessageSet, command);
                    break;

                case 21:
                    RequireSelected();
                    validateMessageSet();

                    if (fpartOffset > 0 || fpartLimit > 0)
                    {
                        // A range always uses BODY.PEEK[] over the whole message; offset 11 with
                        // limit 20 sends "BODY.PEEK[]<10.10>".
                        command = "BODY.PEEK[]<" + ((fpartOffset == 0) ? 0 : fpartOffset - 1) + "." + ((fpartLimit > 0) ? fpartLimit - fpartOffset + 1 : 0) + ">";
                    }
                    else
                    {
                        command = (fpeek) ? "BODY.PEEK[TEXT]" : "RFC822.TEXT";
                    }

                    if (falwaysReturnUids)
                    {
                        command = "(" + command + " UID)";
                    }
                    sendIMAPCommand(fuseUid ? "UID FETCH" : "FETCH", fmessageSet, command);
                    break;
                case 50:
                    RequireSelected();
                    // A part id is required, and a limit below the offset is rejected.
                    if (fpartId.Length == 0 || (fpartLimit > 0 && fpartLimit < fpartOffset))
                    {
                        throw new EngineException(315, "A valid PartId is required for this Action.");
                    }
                    // This fetches only the part's MIME header block, which processPartMimeHeaders
                    // reads for encoding and charset.
                    command = "BODY[" + fpartId + ".MIME]";
                    sendIMAPCommand(fuseUid ? "UID FETCH" : "FETCH", fmessageSet, command);
                    break;
                case 22:
                    RequireSelected();
                    if (fpartId.Length == 0 || (fpartLimit > 0 && fpartLimit < fpartOffset))
                    {
                        throw new EngineException(315, "A valid PartId is required for this Action.");
                    }
                    command = "BODY" + ((fpeek) ? ".PEEK" : "") + "[" + fpartId + "]";

                    if (fpartOffset > 0 || fpartLimit > 0)
                    {
                        // Without a limit only the start is sent, so offset 11 gives "<10>".
                        command = command + "<" + ((fpartOffset == 0) ? 0 : fpartOffset - 1) + ((fpartLimit > 0) ? "." + (fpartLimit - fpartOffset + 1) : "") + ">";
                    }
                    sendIMAPCommand(fuseUid ? "UID FETCH" : "FETCH", fmessageSet, command);
                    break;
                case 23:
                    RequireSelected();
                    validateMessageSet();

                    sendIMAPCommand(fuseUid ? "UID STORE" : "STORE", fmessageSet, formatFlag(23));
                    break;

                case 24:
                    RequireSelected();
                    validateMessageSet();

                    sendIMAPCommand(fuseUid ? "UID STORE" : "STORE", fmessageSet, formatFlag(24));
                    break;
                case 25:
                    RequireSelected();
                    validateMessageSet();

                    sendIMAPCommand(fuseUid ? "UID STORE" : "STORE", fmessageSet, formatFlag(25));
                    break;

                case 31:
                    //get acl
                    sendIMAPCommand("GETACL", quoteMailbox(fmailbox));
                    break;
                case 32:
                    //delete acl
                    sendIMAPCommand("DELETEACL", quoteMailbox(fmailbox), faclIdentifier);
                    break;
                case 33:
                    //set acl
                    sendIMAPCommand("SETACL", quoteMailbox(fmailbox), faclIdentifier + " " + faclRights);
                    break;

                case 51:
                    RequireSelected();
                    validateMessageSet();
                    fmimePartHeaders = "";
                    // Uses the part id argument, not fpartId, so FetchPartHeaders can name any
                    // part.
                    command = "BODY[" + partId + ".MIME]";

                    sendIMAPCommand(fuseUid ? "UID FETCH" : "FETCH", fmessageSet, command);
                    break;

                case 28:
                    // The raw command is sent as given; no parser is tied to action 28, so its
                    // untagged replies are only logged.
                    sendIMAPCommand(frawCommand);
                    break;
            }
        }
        finally
        {
            lock (syncRoot)
            {
                // Always clears the action and response mode, even when the command threw, so the
                // next call is not rejected as busy.
                fcurrentAction = 0;
                EndAction();
                fresponseMode = 0;
                if (pendingError != null)
                {
                    // For error code 201 the socket is closed before the pending error is
                    // rethrown.
                    if (pendingError.GetCode() == 201)
                    {
                        try
                        {
                            CloseSocket(false, false);
                        }
                        catch (EngineException) { }
                    }
                    ThrowPendingError();
                }
                switch (aid)
                {
                    case 21:
                    case 22:
                        base.CloseOutput();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Action 24 adds "+", 25 adds "-" and 23 adds no sign; with fflags "\Seen", action 24 gives
    /// "+FLAGS (\Seen)", and with a store keyword K and argument A it gives "+K (A)".
    /// </summary>
    private string formatFlag(int aid)
    {
        string formatting = "";

        if (aid == 24)
        {
            formatting += "+";
        }
        else if (aid == 25)
        {
            formatting += "-";
        }

        if (storeKeyword.Length == 0)
        {
            formatting = formatting + "FLAGS " + padParens(fflags);
        }
        else
        {
            formatting = formatting + storeKeyword + " " + padParens(storeArgument);
        }

        return formatting;
    }

    /// <summary>
    /// Makes the name an astring and then, when UTF7MailboxNames is on, encodes it in modified
    /// UTF-7; an IOException is rethrown as an EngineException.
    /// </summary>
    private string quoteMailbox(string astring)
    {
        astring = TokenReader.ToAString(astring, true);

        if (futf7MailboxNames)
        {
            try
            {
                astring = fencoder.EncodeUtf7(astring);
            }
            catch (IOException ioe)
            {
                throw new EngineException((Exception)ioe);
            }
        }

        return astring;
    }

    private string decodeMailbox(string astring)
    {
        // The reverse of quoteMailbox's UTF-7 step; it does not strip quotes, which the caller's
        // reader handles.
        if (futf7MailboxNames)
        {
            try
            {
                astring = fencoder.DecodeUtf7(astring);
            }
            catch (IOException ioe)
            {
                throw new EngineException((Exception)ioe);
            }
        }

        return astring;
    }

    /// <summary>
    /// With sort criteria set, sends SORT over the message set, or else the search criteria, or
    /// else ALL, under mode 30 so the "* SORT" reply rewrites fmessageSet as a comma list. For
    /// example, set "1:10" with DATE sends "SORT (DATE) UTF-8 1:10", and a reply "* SORT 4 2 9"
    /// leaves the set "4,2,9".
    /// </summary>
    private void applySortCriteria()
    {
        if (fsortCriteria.Length > 0)
        {
            RequireSelected();
            fsearchResponse = "";

            string the_sc = (GetSortCriteria().StartsWith("(")) ? "" : "(";
            the_sc += fsortCriteria;
            the_sc += (GetSortCriteria().EndsWith(")")) ? "" : ")";

            string encoding = (GetCharset().Length > 0) ? GetCharset() : "UTF-8";

            string searchCriteria = (GetMessageSet().Length > 0) ? fmessageSet : ((fsearchCriteria.Length > 0) ? fsearchCriteria : "ALL");

            fresponseMode = 30;
            sendIMAPCommand(fuseUid ? "UID SORT" : "SORT", the_sc + " " + encoding + " " + searchCriteria);
            fresponseMode = 0;
        }
    }

    /// <summary>
    /// With fold, each header goes through the codec's header encoder at width 72, as APPEND needs;
    /// without it, each is a plain "name: value" line. Every header ends in CRLF.
    /// </summary>
    internal string BuildHeaderText(bool fold)
    {
        string retval = "";
        for (int i = 0; i < fheaders.Size(); i++)
        {
            HeaderValue y = (HeaderValue)fheaders.ItemAt(i);

            if (fold)
            {
                retval = retval + codec.EncodeHeader(y.GetName() + ": ", y.GetValue(), 72) + "\r\n";
            }
            else
            {
                retval = retval + y.GetName() + ": " + y.GetValue() + "\r\n";
            }
        }

        return retval;
    }

    /// <summary>
    /// NIL and empty values give ""; with AutoDecodeHeaders on, encoded words are decoded and the
    /// result is unfolded.
    /// </summary>
    private string decodeHeaderValue(string s)
    {
        s = convertNil(s);
        if (s.Length <= 0)
            return "";
        if (fautoDecodeHeaders)
            return HeaderBlock.Unfold(codec.DecodeHeader(s));
        else
            return s;
    }

    public void SetMessageBytes(byte[] data)
    {
        // Passing true clears the stored charset, so GetMessageBody decodes the bytes with the
        // session codec.
        AppendMessageBytes(data, true);
    }

    public void AppendMessageBytes(byte[] data, bool reset)
    {
        // Calls SetBytes on the buffer; with reset false, the charset found by the last fetch is
        // kept for GetMessageBody.
        fmessageData.SetBytes(data);
        if (reset)
            fmessageCharset = "";
    }

    public byte[] GetMessageBytes()
    {
        return fmessageData.ToArray();
    }

    /// <summary>
    /// Forwards event, code and description to the sink; the extra text is not passed on.
    /// </summary>
    public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
    {
        if (fsink != null)
        {
            fsink.FireConnectionStatus(connectionEvent, statusCode, description);
        }
    }

    public override void OnStartTransfer(int direction)
    {
        if (fsink != null)
        {
            fsink.FireStartTransfer(direction);
        }
    }

    public override void OnEndTransfer(int direction)
    {
        if (fsink != null)
        {
            fsink.FireEndTransfer(direction);
        }
    }

		public virtual void OnHeader(string field, string value) {
            if (fsink != null)
            {
				fsink.FireHeader(field, value);
            }
		}

      /// <summary>
      /// An empty field adds the value to the last header as a continuation while the count is at
      /// most the limit; a new header is added only while the count is below it, and -1 means no
      /// limit. OnHeader is raised for every line, including dropped ones.
      /// </summary>
      private void addHeaderLine(string field, string value, bool unchanged)
      {
         if (field.Length == 0 && (fheaderLimit == -1 || fheaders.Size() <= fheaderLimit))
         {
            ((HeaderValue)fheaders.Last()).AppendToken(value, unchanged);
         }
         else if (fheaderLimit == -1 || fheaders.Size() < fheaderLimit)
         {
            fheaders.Append(new HeaderValue(field, value));
         }
         OnHeader(field, value);
      }

    /// <summary>
    /// Every logged line marks activity. Callers pass 0 for sent text, 1 for replies and 2 for
    /// status notes.
    /// </summary>
    public override void LogTrail(int direction, string text)
    {
        MarkActivity(0);
        if (fsink != null)
        {
            fsink.FirePITrail(direction, text);
        }
    }

    public void OnMailboxAcl(string mailbox, string identifier, string rights)
    {
        if (fsink != null)
        {
            fsink.FireMailboxACL(mailbox, identifier, rights);
        }
    }

      public virtual void OnMailboxList(string name, string delimiter, string flags)
      {
          // MailboxLimit -1 stores every entry, a positive value caps the stored count and 0
          // stores none; the sink hears about every mailbox in any case.
          if (fmailboxLimit == -1 || (fmailboxLimit > 0 && GetMailboxEntryCount() < fmailboxLimit))
          {
              fmailboxes.Append(new MailboxEntry(name, delimiter, flags));
          }
          if (fsink != null)
          {
              fsink.FireMailboxList(name, delimiter, flags);
          }
      }

      public virtual void OnMessageInfo(string id, string subject, string date, string from, string flags, long messageSize, string messageId, string threadId, string labels)
      {
         // The same limit rules apply with MessageInfoLimit; the sink is not given the message-id,
         // thread and label values that the stored entry keeps.
         if (fmessageInfoLimit == -1 || (fmessageInfoLimit > 0 && GetMessageInfoCount() < fmessageInfoLimit))
         {
            fmessageInfos.Append(new MessageInfoEntry(id, subject, date, from, flags, messageSize, messageId, threadId, labels));
         }

         if (fsink != null)
         {
            fsink.FireMessageInfo(id, subject, date, from, flags, messageSize);
         }
      }

      public virtual void OnMessagePart(string partId, long size, string contentType, string fileName, string encoding, string parameters, string multipartType, string contentId, string disposition)
      {
         // The same limit rules apply with MessagePartLimit, and the sink receives every part with
         // all of its fields.
         if (fmessagePartLimit == -1 || (fmessagePartLimit > 0 && GetMessagePartCount() < fmessagePartLimit))
         {
            fmessageParts.Append(new MessagePartEntry(partId, size, contentType, fileName, encoding, parameters, multipartType, contentId, disposition));
         }

         if (fsink != null)
            fsink.FireMessagePart(partId, size, contentType, fileName, encoding, parameters, multipartType, contentId, disposition);
      }

      public virtual void OnTransfer(int dir, int count, string str)
      {
            // The percent comes from the total set for this direction before the transfer began.
            if (fsink != null)
                fsink.FireTransfer(dir, count, transferProgress[dir].Percent(count), str);
      }

      private string convertNil(string val)
      {
         // Null and NIL in any case both become "", so callers never see the protocol's NIL
         // marker.
         if ((val == null) || (ByteSegments.EqualsIgnoreCase(val, "NIL")))
            return "";
         else
            return val;
      }
	}
}
