/*
 * Builds and sends mail over SMTP. Connect, Send, Reset and the other action methods each pass an
 * action code to RunAction, which claims a single busy slot under syncRoot, connects and
 * authenticates when needed, runs the step, and disconnects afterwards if no connection existed
 * before. For a send, BuildHeaders turns the header fields into headerText. SendMessage then
 * writes the envelope commands, headers and body either to the server or, while spoolStream is
 * set, to a queue file. EnqueueMessage produces such queue files, and SendQueuedFiles later
 * replays them over one connection, renaming each to record how it ended.
 */
using System;

namespace App.Exceptions
{
  internal class MailSender: IAuthSettings
  {
    /// <summary>
    /// 0 means idle. RunAction stores the running action code here and always sets it back to 0.
    /// SendLine checks for 5 so that EXPN reply lines reach HandleExpand.
    /// </summary>
    private int currentAction = 0;
    /// <summary>
    /// Line width used for header folding while foldHeaders is true, and for EXPN/VRFY argument
    /// encoding. SetMaxHeaderLength turns negative values into 0.
    /// </summary>
    private int maxHeaderLength = 72;
    private bool useEhlo = true;
    private bool stopOnToErrors = true;
    private bool stopOnCcErrors = true;
    /// <summary>
    /// By default a rejected To or Cc recipient aborts the send, but a rejected Bcc recipient is
    /// only reported (see the catch in SendMessage).
    /// </summary>
    private bool stopOnBccErrors = false;
    private string fromAddress = "";
    private string replyTo = "";
    private string subject = "";
    private string otherHeaders = "";
    private string messageText = "";
    private string helloName = "";
    private string rawCommand = "";
    private string userName = "";
    private string password = "";
    private string returnPath = "";
    /// <summary>
    /// While this is non-null, SendMessage writes every command and data byte here instead of to
    /// the server, reads no replies, and RunAction skips connecting. Only EnqueueMessage sets it.
    /// </summary>
    private MessageStreamAdapter spoolStream = null;
    private bool keepQueue = false;
    /// <summary>
    /// Cached encoding of messageText. Null marks it stale, and GetMessageBytes re-encodes on the
    /// next read.
    /// </summary>
    private byte[] messageBytes = ClientContext.EmptyBytes;
    private string returnReceiptTo = "";
    private string dispositionNotificationTo = "";
    private int priority = 0;
    private int importance = 0;
    private int sensitivity = 0;
    private IMailConfigurable eventSink = null;
    /// <summary>
    /// "*" asks for an automatic value. BuildHeaders(true) generates it into generatedDate, and
    /// later builds with generate=false reuse it, so previews show the same Date the send used.
    /// messageId follows the same scheme.
    /// </summary>
    private string dateHeader = "*";
    private string generatedDate = "";
    private string messageId = "*";
    private string generatedMessageId = "";
    private bool allowEmptyTo = false;
    /// <summary>
    /// Holds To (kind 0), Cc (1) and Bcc (2) entries. ExpandAddress and VerifyAddress replace the
    /// whole list with a single entry.
    /// </summary>
    private ObjectList recipients = new ObjectList();
    private ObjectList headers = new ObjectList();
    private string headerText = "";
    private bool foldHeaders = true;
    private bool sendReset = true;
    private string authorizationIdentity = "";
    /// <summary>
    /// BuildHeaders compares this to "md5" ignoring case; any other text selects the other id mode.
    /// </summary>
    private string messageIdAlgorithm = "MD5";
  
    public MailSender(Object owner, Object context)
      : base(owner, context)
    {
      // Only an owner implementing IMailConfigurable receives events; otherwise every Fire* call
      // in the handlers below is skipped.
      if (owner is IMailConfigurable) {
        eventSink = (IMailConfigurable)owner;
      }
      SetLineEnd(ClientContext.CrLf);
      
      // Engine errors from these defaults are swallowed so construction still finishes.
      try {
        SetLineLimit(4096);
        SetBufferSize(262144);
        SetRemotePort(25);
      } catch (EngineException) {
      }
      
      ResetState();
      defaultPort = 25;
    }

    public override void SetAuthMechanism(int code) {
      // Code 6 also sets kerberosAuth; ConnectAndLogin runs the GSSAPI exchange for this code.
      if (code == 6) {
        kerberosAuth = true;
      }
      
      base.SetAuthMechanism(code);
    }
    
    /// <summary>
    /// For each known name, a query returns the current value as text, and an assignment stores it
    /// and falls through to the final empty return. Unknown names go to the inherited handler.
    /// Example: querying KeepQueue while it is true gives "True", because bool concatenation uses
    /// ToString.
    /// </summary>
    protected internal override string ReadSetting(CommandArgs args) {
      if (args.NameIs("KeepQueue")) {
        if (args.IsQuery()) {
          return "" + keepQueue;
        }
        else {
          keepQueue = args.GetBool();
        }
      }
      else if (args.NameIs("MaxHeaderLength")) {
        if (args.IsQuery()) {
          return "" + GetMaxHeaderLength();
        }
        else {
          SetMaxHeaderLength(args.GetInt());
        }
      }
      else if (args.NameIs("AllowEmptyTo")) {
        if (args.IsQuery()) {
          return "" + GetAllowEmptyTo();
        }
        else {
          SetAllowEmptyTo(args.GetBool());
        }
      }
      else if (args.NameIs("Hello")) {
        if (args.IsQuery()) {
          return "" + GetHelloName();
        }
        else {
          SetHelloName(args.GetValue());
        }
      }
      else if (args.NameIs("StopOnBccErrors")) {
        if (args.IsQuery()) {
          return "" + stopOnBccErrors;
        }
        else {
          stopOnBccErrors = args.GetBool();
        }
      }
      else if (args.NameIs("StopOnToErrors")) {
        if (args.IsQuery()) {
          return "" + stopOnToErrors;
        }
        else {
          stopOnToErrors = args.GetBool();
        }
      }
      else if (args.NameIs("StopOnCcErrors")) {
        if (args.IsQuery()) {
          return "" + stopOnCcErrors;
        }
        else {
          stopOnCcErrors = args.GetBool();
        }
      }
      else if (args.NameIs("OtherHeaders")) {
        if (args.IsQuery()) {
          return GetOtherHeaders();
        }
        else {
          // OtherHeaders and ReturnPath take the raw value, unlike the other string settings,
          // which use GetValue.
          SetOtherHeaders(args.GetRawValue());
        }
      }
      else if (args.NameIs("ReturnPath")) {
        if (args.IsQuery()) {
          return GetReturnPath();
        }
        else {
          SetReturnPath(args.GetRawValue());
        }
      }
      else if (args.NameIs("FoldHeaders")) {
        if (args.IsQuery()) {
          return "" + foldHeaders;
        }
        else {
          foldHeaders = args.GetBool();
        }
      }
      else if (args.NameIs("AuthorizationIdentity")) {
        if (args.IsQuery()) {
          return "" + authorizationIdentity;
        }
        else {
          authorizationIdentity = args.GetValue();
        }
      }
      else if (args.NameIs("MessageIdAlgorithm")) {
        if (args.IsQuery()) {
          return messageIdAlgorithm;
        }
        else {
          messageIdAlgorithm = args.GetValue();
        }
      }
      else if (args.NameIs("SendRSET")) {
        if (args.IsQuery()) {
          return "" + sendReset;
        }
        else {
          sendReset = args.GetBool();
        }
      }
      else {
        return base.ReadSetting(args);
      }
      return "";
    }

    // -- External Methods --
    public void Connect()
    {
      // RunAction counts action 1 as already connected, so the session it opens stays open for
      // later actions instead of being closed in RunAction's finally.
      RunAction(1);
    }

    public void Disconnect()
    {
      // Action 2 sends QUIT and closes. Errors during the disconnect are swallowed.
      RunAction(2);
    }

    public void ExpandAddress(string address)
    {
      // This discards any To/Cc/Bcc already set for a message, so the recipients must be set again
      // before a send.
      recipients.Clear();
      recipients.Add(new EnvelopeAddress("", address, "", 0));
      RunAction(5);
    }

    /// <summary>
    /// Fails with 202 if the directory does not exist, and returns without connecting when the
    /// filter finds no files. Otherwise it logs in once and sends the files in listing order. An
    /// exception from any file ends the loop, and the finally block always sends QUIT and closes.
    /// </summary>
    public void SendQueuedFiles(string queueDir)
    {
      FileReference directory = new FileReference(queueDir);
      queueDir = directory.GetPath();
      if (!directory.Exists()) {
        throw new EngineException(202, "Could not find QueueDir \"" + queueDir + "\".");
      }
      
      string[] fileNames = directory.ListFileNames(new QueuedFileFilter());
      if (fileNames.Length == 0) {
        return;
      }
      try {
        ConnectAndLogin();
        for (int i = 0; i < fileNames.Length; i++) {
          SendQueuedFile(queueDir, fileNames[i]);
        }
      }
      finally {
        ForceDisconnect();
        BeginAction();
      }
    }

    /// <summary>
    /// Replays one file written by EnqueueMessage. Command lines up to and including DATA are sent
    /// one at a time with their replies checked, and then the rest of the file is streamed raw.
    /// Example: "q/abc.queued" becomes "q/abc.sending" while in use. After success it is renamed
    /// "q/abc.sent" when keepQueue is set and deleted otherwise; after failure it becomes
    /// "q/abc.failed".
    /// </summary>
    private void SendQueuedFile(string queueDir, string fileName)
    {
      ReleaseConnection();
      FileReference file = null;
      RandomAccessStream reader = null;
      
      // Appends a separator so that the concatenation below forms a path inside the directory.
      if (!queueDir.EndsWith(FileReference.GetDirectorySeparator())) {
        queueDir = queueDir + FileReference.GetDirectorySeparator();
      }
      string filePath = queueDir + fileName;
      // Strips the last extension, so every later name is derived from the same stem.
      string baseName = ByteSegments.Slice(filePath, 0, filePath.LastIndexOf("."));
      bool sent = false;
      
      try {
        file = new FileReference(filePath);
        // Renaming first marks the file as in progress, so a listing that selects queued files
        // does not pick it up again.
        if (!file.MoveTo(new FileReference(baseName + ".sending"))) {
          throw new EngineException(306, "Could not create file \"" + baseName + ".sending\".");
        }
        
        file = new FileReference(baseName + ".sending");
        reader = new RandomAccessStream(file.GetPath(), "r");
        // Clears any earlier transaction on the reused connection before the stored MAIL FROM is
        // replayed.
        if (sendReset) SendCommand("RSET");
        
        string line = "";
        // An empty line also ends the command phase, just as DATA does.
        while ((line = reader.ReadLine()).Length > 0)
        {
          SendCommand(line);
          if (line.Equals("DATA")) break;
        }
        
        // Uses the inherited buffer size, which the constructor sets to 262144, and falls back to
        // 65536 when that size is 0.
        byte[] buffer = new byte[base.GetBufferSize() == 0 ? 65536 : base.GetBufferSize()];
        int count = 0;
        
        OnStartTransfer(0);
        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
        {
          SendRaw(buffer, 0, count, 2);
        }
        OnEndTransfer(0);
        
        // The stored body already ends with the "." line that SendMessage wrote. The null command
        // is used, as for the greeting in ConnectAndLogin, to collect the server's reply after the
        // data.
        SendCommand(null);
        sent = true;
      }
      catch (System.IO.IOException) { throw new EngineException(305, "Could not read file."); }
      finally {
        try {
          if (reader != null) reader.Close();
        }
        catch (System.IO.IOException) { }
        // The rename or delete runs even when an exception is already propagating, and its own
        // failure raises 304 or 306.
        if (sent) {
          if (keepQueue) {
            if (!file.MoveTo(new FileReference(baseName + ".sent"))) throw new EngineException(306, "Could not create file \"" + baseName + ".sent\".");
          }
          else if (!file.Delete()) throw new EngineException(304, "Could not delete file \"" + baseName + ".sending\".");
        }
        else {
          if (!file.MoveTo(new FileReference(baseName + ".failed"))) throw new EngineException(306, "Could not create file \"" + baseName + ".failed\".");
        }
      }
    }

    /// <summary>
    /// Creates a new file in queueDir and runs a normal Send with spoolStream pointing at it. The
    /// file therefore holds the envelope commands, headers, body and terminating dot, with no
    /// server contact. The file is then renamed to ".queued" and its path returned. CloseSpoolFile
    /// runs in a finally block, so a failed Send still releases the file and puts later sends back
    /// on the network.
    /// </summary>
    public string EnqueueMessage(string queueDir)
    {
      FileReference file = null;
      
      file = FileReference.CreateInDirectory(queueDir);
      string path = file.GetPath();
      
      try {
        OpenSpoolFile(path);
        Send();
      }
      finally {
        CloseSpoolFile();
      }
      
      string baseName = ByteSegments.Slice(path, 0, path.LastIndexOf("."));
      
      int i = 0;
      // When the rename fails, it retries with a numbered stem. Example: "out.tmp" tries
      // "out.queued", then "out_0.queued", "out_1.queued", and so on, stopping once the counter
      // passes 10000.
      while (!file.MoveTo(new FileReference(baseName + ".queued")) && i < 10000) {
        baseName = ByteSegments.Slice(path, 0, path.LastIndexOf(".")) + "_" + (i++).ToString();
      }
      return file.GetPath();
    }

    public void Reset()
    {
      // Action 4 only runs ResetState. Settings, credentials and any open connection are kept.
      RunAction(4);
    }

    public virtual void Send()
    {
      // Action 3 sends with MAIL FROM. SendSamlMail, SendSomlMail and SendSendMail use codes 7, 8
      // and 9 for the SAML, SOML and SEND verbs through the same path.
      RunAction(3);
    }

    public void SendSamlMail()
    {
      RunAction(7);
    }

    public void SendSendMail()
    {
      RunAction(9);
    }

    public void SendSomlMail()
    {
      RunAction(8);
    }

    public void VerifyAddress(string address)
    {
      recipients.Clear();
      recipients.Add(new EnvelopeAddress("", address, "", 0));
      // After the VRFY reply, Verify replaces the recipients with one entry holding the raw reply
      // line.
      RunAction(6);
    }

    public void AttachStream(MessageStreamAdapter stream)
    {
      SetAttachedStream(stream);
      // A non-null stream clears attachedFile, so the attached stream replaces any file
      // attachment.
      if (attachedStream != null) {
        attachedFile = "";
      }
    }
    
    // -- Internal Methods --
    private void SendRawLine(string line)
    {
      // Unlike SendLine, this reads one reply and does not check its code. ConnectAndLogin uses it
      // to answer a failing XOAUTH2 challenge with an empty line.
      LogTrail(0, line);
      SendAndReceive(line, "\r\n");
      LogTrail(1, lastReply);
    }

    internal void SendCommand(string command)
    {
      SendLine(command, null);
    }

    /// <summary>
    /// With a stream, it writes the command and CRLF as Latin-1 bytes and reads no reply. Otherwise
    /// it sends the command and reads replies until a final one. A 1xx reply is skipped. A 2xx line
    /// with '-' in position 3 continues a multi-line reply. A final 2xx or any 3xx returns.
    /// Anything else, or an empty reply, throws 161. Example: "250-SIZE" keeps reading, "250 OK"
    /// returns, and "550 No" throws.
    /// </summary>
    internal void SendLine(string command, MessageStreamAdapter stream)
    {
      if (command != null) LogTrail(0, command);
      if (stream != null) {
        try {
          stream.Write(ByteSegments.Latin1Bytes(command + "\r\n"));
        }
        catch (System.IO.IOException ex) { throw new EngineException(304, ex.Message); }
      }
      else {
        SendAndReceive(command, "\r\n");
        bool failed = false;
        // ReadResponseBody runs as the loop step, so each pass examines the next line of the same
        // reply.
        for (; true; ReadResponseBody()) {
          LogTrail(1, lastReply);
          
          int length = lastReply.Length;
          if (length > 0) {
            switch (lastReply[0]) {
              case '1': break;
              case '2':
                if (length > 3) {
                  if (currentAction == 5) {
                    // Passes the text after the four-character code prefix; a bare "250" has no
                    // text and is not passed.
                    HandleExpand(ByteSegments.Slice(lastReply, 4));
                  }
                  if (lastReply[3] == '-') {
                    break;
                  }
                }
                return;
              case '3':
                return;
              default:
                failed = true;
                break;
            }
          }
          else {
            failed = true;
          }
          
          if (failed) {
            throw new EngineException(161, "SMTP protocol error. " + lastReply + ".");
          }
        }
      }
    }

    private string ExtractAddress(string address)
    {
      int start = address.IndexOf('<') + 1;
      int end = address.IndexOf('>');
      
      if (end == -1) {
        end = address.Length;
      }
      if (end - start > 256) {
        end = start + 256;
      }
      
      return ByteSegments.Slice(address, start, end);
    }

    private ObjectList ParseHeaderList(string text)
    {
      ObjectList list = new ObjectList();
      
      HeaderBlock.ParseHeaders(list, text);
      
      return list;
    }

    public ObjectList GetHeaders()
    {
      // Builds with generate=false, so a preview reuses the last generated Date and Message-Id
      // instead of creating new ones.
      BuildHeaders(false);
      return headers;
    }

    public string GetHeaderText()
    {
      BuildHeaders(false);
      return headerText;
    }

    private string FormatHeader(string name, string value, bool encode)
    {
      // Int32.MaxValue as the width effectively turns folding off when foldHeaders is false.
      int lineLength = foldHeaders ? maxHeaderLength : System.Int32.MaxValue;
      if (encode) {
        return codec.EncodeHeader(name, value, lineLength);
      }
      else {
        return codec.FoldHeader(name + value, lineLength);
      }
    }

    /// <summary>
    /// If OtherHeaders begins with CRLF, the text after it becomes the entire header block and the
    /// field-based headers are ignored. Otherwise headers are added in this order: To, From,
    /// Content-Type, Subject, Reply-To, Date, Message-Id, Cc, the receipt headers, then Priority,
    /// Importance and Sensitivity. OtherHeaders is appended as is, and the headers list is parsed
    /// back from the final text.
    /// </summary>
    public void BuildHeaders(bool generate)
    {
      if (GetOtherHeaders().StartsWith("\r\n")) {
        headerText = GetOtherHeaders().Substring(2);
        headers = ParseHeaderList(headerText);
      }
      else {
        TextBuffer builder = new TextBuffer();
        
        string to = GetToAddress();
        if (to.Length > 0) {
          builder.Append(FormatHeader("To: ", to, true) + "\r\n");
        }
        if (fromAddress.Length > 0) {
          builder.Append(FormatHeader("From: ", fromAddress, true) + "\r\n");
        }
        if (codec.GetCharset().Length > 0) {
          int index = GetOtherHeaders().ToLower().IndexOf("content-type:");
          // The default Content-Type is skipped only when OtherHeaders already has one at the
          // start of a line. Example: "X: y\r\nContent-Type: a" finds it right after CRLF and
          // skips, while "X-Content-Type: a" matches mid-line at index 2, so the default is still
          // added.
          if (!(index != -1 && (index <= 0 || GetOtherHeaders().LastIndexOf("\r\n", index) + 2 == index))) {
            builder.Append(FormatHeader("Content-Type: ", "text/plain; charset=" + codec.GetCharset(), false) + "\r\n");
          }
        }
        if (subject.Length > 0) {
          builder.Append(FormatHeader("Subject: ", subject, true) + "\r\n");
        }
        if (replyTo.Length > 0) {
          builder.Append(FormatHeader("Reply-To: ", replyTo, true) + "\r\n");
        }
        string date = "";
        if (dateHeader.Equals("*")) {
          if (generate) {
            // Only SendMail passes generate=true, so each send stamps a fresh Date.
            generatedDate = MailboxNameEncoder.Now();
          }
          if (generatedDate.Length > 0) {
            date = generatedDate;
          }
        }
        else {
          date = dateHeader;
        }
        if (date.Length > 0) {
          builder.Append(FormatHeader("Date: ", date, false) + "\r\n");
        }
        string id = "";
        if (messageId.Equals("*")) {
          if (generate) {
            // The result is wrapped in angle brackets and given a domain derived from fromAddress.
            generatedMessageId = "<" + MessageIdGenerator.AddDomain(MessageIdGenerator.UniqueId(this, ByteSegments.EqualsIgnoreCase("md5", messageIdAlgorithm) ? 6 : 7), fromAddress) + ">";
          }
          if (generatedMessageId.Length > 0) {
            id = generatedMessageId;
          }
        }
        else {
          id = messageId;
        }
        if (id.Length > 0) {
          builder.Append(FormatHeader("Message-Id: ", id, false) + "\r\n");
        }
        string cc = GetCcAddress();
        if (cc.Length > 0) {
          builder.Append(FormatHeader("Cc: ", cc, true) + "\r\n");
        }
        if (returnReceiptTo.Length > 0) {
          builder.Append("Return-Receipt-To: " + returnReceiptTo + "\r\n");
        }
        if (dispositionNotificationTo.Length > 0) {
          builder.Append("Disposition-Notification-To: " + dispositionNotificationTo + "\r\n");
        }
        
        // Values outside 1 to 3, including the default 0, add no header. Importance and
        // Sensitivity follow the same rule.
        switch (priority) {
          case 1:
            builder.Append("Priority: Normal\r\n");
            break;
          case 2:
            builder.Append("Priority: Urgent\r\n");
            break;
          case 3:
            builder.Append("Priority: Non-Urgent\r\n");
            break;
        }
        switch (importance) {
          case 1:
            builder.Append("Importance: High\r\n");
            break;
          case 2:
            builder.Append("Importance: Normal\r\n");
            break;
          case 3:
            builder.Append("Importance: Low\r\n");
            break;
        }
        switch (sensitivity) {
          case 1:
            builder.Append("Sensitivity: Personal\r\n");
            break;
          case 2:
            builder.Append("Sensitivity: Private\r\n");
            break;
          case 3:
            builder.Append("Sensitivity: Company-Confidential\r\n");
            break;
        }
        if (GetOtherHeaders().Length > 0) {
          builder.Append(GetOtherHeaders());
        }
        
        headerText = builder.GetText();
        headers = ParseHeaderList(headerText);
      }
    }

    private void SendMessage(string verb)
    {
      // Cc or Bcc recipients alone do not satisfy the To check below unless allowEmptyTo is set.
      if (fromAddress.Length == 0) {
        throw new EngineException(164, "Please specify a sender (From).");
      }
      bool hasTo = false;
      for (int i = 0; i < recipients.Size(); i++) {
        if (GetRecipient(i).GetKind() == 0) {
          hasTo = true;
          break;
        }
      }
      
      if (!(hasTo || allowEmptyTo)) {
        throw new EngineException(165, "Please specify a recepient (To).");
      }
      
      // RSET is sent only to a live server and is never written into a spool file.
      if (spoolStream == null) {
        if (sendReset) SendCommand("RSET");
      }
      
      // The envelope sender is ReturnPath when set, otherwise From, reduced to the bare address by
      // ExtractAddress.
      SendLine(verb + " FROM: <" + ExtractAddress((returnPath.Length > 0 ? returnPath : fromAddress)) + ">", spoolStream);
      
      for (int j = 0; j < recipients.Size(); j++) {
        EnvelopeAddress recipient = GetRecipient(j);
        // Entries with an empty address produce no RCPT command.
        if (recipient.GetAddress().Length == 0) {
          continue;
        }
        try {
          string parameters = recipient.GetOptions().Length > 0 ? " " + recipient.GetOptions() : "";
          SendLine("RCPT TO: <" + recipient.GetAddress() + ">" + parameters, spoolStream);
        }
        catch (EngineException ex) {
          // With default settings, a rejected Bcc is reported through ReportError and the loop
          // continues, while a rejected To or Cc is rethrown and aborts the send.
          if ((recipient.GetKind() == 0 && !stopOnToErrors) || (recipient.GetKind() == 1 && !stopOnCcErrors) || (recipient.GetKind() == 2 && !stopOnBccErrors)) {
            ReportError(ex);
          }
          else {
            throw ex;
          }
        }
      }
      
      SendLine("DATA", spoolStream);
      
      // The blank line after the headers separates them from the body.
      SendText(GetHeaderText() + "\r\n", spoolStream);
      byte[] body = GetMessageBytes();
      long attachedLength = base.GetAttachedSize();
      // The progress total covers body plus attachment. When both are empty, no transfer events
      // fire.
      long total = attachedLength + body.Length;
      if (total != 0) {
        transferProgress[0].total = total;
        base.bytesSent = 0;
        OnStartTransfer(0);
        ByteBuffer buffer = new ByteBuffer().SetBytes(body);
        // Line breaks in the body are normalized before sending.
        SendData(BufferHelper.NormalizeLineBreaks(buffer).ToArray(), 2, spoolStream);
        if (attachedLength != 0) SendFile(attachedFile, 2, 1, false, spoolStream);
        OnEndTransfer(0);
      }
      // The CRLF makes the "." terminator start its own line even when the body lacks a final line
      // break.
      SendText("\r\n", spoolStream);
      SendLine(".", spoolStream);
    }

    private void SendMail(int action)
    {
      // Generating here gives every send a new Date and Message-Id when those are set to "*". Any
      // other action code builds headers but sends nothing.
      BuildHeaders(true);
      switch (action) {
        case 8: SendMessage("SOML"); break;
        case 7: SendMessage("SAML"); break;
        case 9: SendMessage("SEND"); break;
        case 3: SendMessage("MAIL"); break;
      }
    }

    private void Expand()
    {
      // The To list is encoded header-style with EXPN as the prefix.
      SendCommand(codec.EncodeHeader("EXPN ", GetToAddress(), maxHeaderLength));
    }

    private void Verify()
    {
      SendCommand(codec.EncodeHeader("VRFY ", GetToAddress(), maxHeaderLength));
      recipients.Clear();
      recipients.Add(new EnvelopeAddress("", lastReply, "", 0));
    }
    
    protected internal virtual void ResetState()
    {
      // Clears message content, recipients and the attached file name, and returns Date and
      // Message-Id to automatic mode. Server, credentials, flags and the connection are left
      // untouched. With messageBytes null, the next GetMessageBytes re-encodes the now-empty
      // messageText.
      generatedMessageId = generatedDate = returnPath = returnReceiptTo = dispositionNotificationTo = attachedFile = messageText = otherHeaders = subject = replyTo = fromAddress = "";
      messageId = dateHeader = "*";
      priority = importance = sensitivity = 0;
      messageBytes = null;
      recipients.Clear();
    }
    
    internal override void ResetMode()
    {
      sslStartMode = 3;
    }
    
    /// <summary>
    /// Does nothing if already connected, and uses the host name when no hello name is set. TLS
    /// starts right after opening for mode 1, or for mode 0 on a port other than 25. Mode 0 on port
    /// 25, and mode 2, first read the greeting, send HELO and STARTTLS, then start TLS. Example:
    /// mode 0 on port 465 starts TLS immediately, while mode 0 on port 25 uses STARTTLS. EHLO
    /// follows, with a fallback to HELO, and then authentication.
    /// </summary>
    private void ConnectAndLogin()
    {
      if (!base.IsConnected()) {
        string hello = helloName;
        if (helloName.Length == 0) {
          hello = ThreadWaiter.GetHostName();
        }
        LogTrail(2, "Connecting to mail server.");
        
        base.OpenConnection();
        bool greeted = false;
        
        try {
          int sslMode = base.GetSslStartMode();
          if (sslMode == 1 || (sslMode == 0 && base.GetRemotePort() != 25)) {
            base.StartTls();
          }
          else if (sslMode == 0 || sslMode == 2) {
            SendCommand(null);
            greeted = true;
            SendCommand("HELO " + hello);
            SendCommand("STARTTLS");
            base.StartTls();
          }
          
          // With immediate TLS the greeting has not been read yet, so it is read here after the
          // handshake.
          if (!greeted) SendCommand(null);
          
          bool useHelo = true;
          if (useEhlo) {
            // A rejected EHLO falls back to HELO; the EHLO failure is not reported.
            try {
              SendCommand("EHLO " + hello);
              useHelo = false;
            }
            catch (EngineException) { }
          }
          
          if (useHelo) {
            SendCommand("HELO " + hello);
          }
          
          // Encodes each credential as a single unwrapped line for AUTH LOGIN.
          ByteEncoder encoder = new ByteEncoder(null, syncRoot);
          encoder.format = 1;
          encoder.SetWrapLines(false);
          switch (authMechanism) {
            case 0: {
              // AUTH LOGIN runs only when both user name and password are set; otherwise no
              // authentication happens at all.
              if ((userName.Length > 0 && password.Length > 0)) {
                SendCommand("AUTH LOGIN");
                encoder.SetDecoded(ByteSegments.Latin1Bytes(userName));
                encoder.DoAction(2);
                SendCommand(ByteSegments.Latin1String(encoder.GetEncoded()));
                encoder.SetDecoded(ByteSegments.Latin1Bytes(password));
                encoder.DoAction(2);
                SendCommand(ByteSegments.Latin1String(encoder.GetEncoded()));
              }
              break;
            }
            case 1: {
              SendCommand("AUTH CRAM-MD5");
              // The challenge is the reply text after its first space. Example: "334 abc" gives
              // "abc".
              string challenge = ByteSegments.Slice(lastReply, lastReply.IndexOf(" ") + 1);
              string response = ByteSegments.Latin1String(CramMd5Response(ByteSegments.Latin1Bytes(challenge), userName, password));
              SendCommand(response);
              break;
            }
            case 2: {
              SendCommand("AUTH NTLM " + GetSaslToken("NTLM", userName, password, base.GetRemoteHost(), ""));
              SendCommand(GetSaslToken("NTLM", userName, password, base.GetRemoteHost(), ByteSegments.Slice(lastReply, lastReply.IndexOf(" "))));
              break;
            }
            case 6: {
              string servicePrincipal = GetServicePrincipal();
              // Falls back to "SMTP/" plus the remote host when no service principal is
              // configured.
              if ((servicePrincipal == null || servicePrincipal.Length == 0)) servicePrincipal = "SMTP/" + base.GetRemoteHost();
              SendCommand("AUTH GSSAPI " + GetSaslToken("Kerberos", userName, password, servicePrincipal, ""));
              SendCommand(KerberosResponse(ByteSegments.Slice(lastReply, lastReply.IndexOf(" ") + 1), userName));
              break;
            }
            case 7: {
              BearerAuth bearer = new BearerAuth();
              bearer.SetVariant(1);
              SendCommand("AUTH XOAUTH2 " + bearer.BuildCredential(userName, password, authorizationIdentity));
              // A 334 reply here carries error details. Their decoded text goes into the
              // exception, and an empty line is sent first to end the exchange.
              if (lastReply.StartsWith("334 ")) {
                string details = ByteSegments.Slice(lastReply, 4);
                details = details.Trim();
                details = ByteSegments.Latin1String(ByteSegments.FromBase64(details));
                SendRawLine("");
                throw new EngineException(161, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + details + ".");
              }
              break;
            }
            case 4: {
              PlainAuth plain = new PlainAuth();
              plain.SetVariant(1);
              SendCommand("AUTH PLAIN " + plain.BuildCredential(userName, password, authorizationIdentity));
              break;
            }
          } // switch
        }
        catch (EngineException) {
          // Any login or TLS failure drops the connection before rethrowing, so no half-open
          // session is left behind.
          ForceDisconnect();
          throw;
        }
      }
    }

    private void ForceDisconnect()
    {
      if (base.IsConnected()) {
        try {
          LogTrail(2, "Forcing disconnection from SMTP server.");
          SendCommand("QUIT");
        }
        catch (System.Exception) {  }
        try {
          CloseConnection(false);
        }
        catch (System.Exception) {  }
      }
    }

    internal void ReleaseConnection()
    {
      base.BeginAction();
    }

    public bool IsIdle()
    {
      return (currentAction == 0);
    }
    
    /// <summary>
    /// Action 0 interrupts instead of running. The busy check and claim happen together under
    /// syncRoot, so a second action started meanwhile fails with 166.
    /// </summary>
    protected internal void RunAction(int action)
    {
      if (action == 0) {
        Interrupt();
      }
      else {
        lock (syncRoot) {
          if (currentAction != 0) {
            throw new EngineException(166, "Busy performing current action.");
          }
          
          ReleaseConnection();
          currentAction = action;
        }
        
        // Example: Send without a prior Connect gives false here, so the finally block
        // disconnects. After Connect, later sends find the connection open and leave it open.
        bool wasConnected = base.IsConnected() || action == 1;
        
        try {
          switch (action) {
            case 3:
            case 7:
            case 8:
            case 9:
              // In spool mode nothing is connected; SendMessage writes only to the file.
              if (spoolStream == null) ConnectAndLogin();
              SendMail(action);
              break;
            case 1: ConnectAndLogin();
              break;
            case 2: ForceDisconnect();
              break;
            case 4: ResetState();
              break;
            case 5: ConnectAndLogin();
              Expand();
              break;
            case 6: ConnectAndLogin();
              Verify();
              break;
            case 10: ConnectAndLogin();
              if (!(rawCommand.Length <= 0)) {
                SendCommand(rawCommand);
              }
              break;
          } // switch
        }
        finally {
          // Read before ForceDisconnect runs. A pending error is rethrown, and code 201 closes the
          // connection first.
          EngineException error = pendingError;
          
          if (!wasConnected) ForceDisconnect();
          
          lock (syncRoot) {
            try {
              if (error != null) {
                if (error.GetCode() == 201) {
                  CloseConnection(false);
                }
                throw error;
              }
            }
            finally {
              // Runs even while the pending error propagates, so a failed action never leaves the
              // instance busy.
              currentAction = 0;
            }
          }
          
          BeginAction();
        }
      }
    }

    public EnvelopeAddress GetRecipient(int index)
    {
      EnsureRecipient(index);
      return (EnvelopeAddress)recipients.ItemAt(index);
    }

    internal void EnsureRecipient(int index)
    {
      // Indexes outside the list fail with 202. An empty slot is filled with a blank
      // EnvelopeAddress, so GetRecipient never returns null.
      if (!(index >= 0 && index < recipients.Size())) {
        throw new EngineException(202, "Invalid MessageRecipientIndex");
      }
      if (recipients.ItemAt(index) == null) {
        recipients.Replace(new EnvelopeAddress(), index);
      }
    }

    public ObjectList GetRecipients()
    {
      return recipients;
    }

    public void SetUserName(string value)
    {
      userName = value != null ? value : "";
    }
    public string GetUserName()
    {
      return userName;
    }
    public void SetPassword(string value)
    {
      password = value != null ? value : "";
    }
    public string GetPassword()
    {
      return password;
    }
    public string GetMailServer()
    {
      return base.GetRemoteHost();
    }
    public void SetMailServer(string value)
    {
      try {
        SetRemoteHost(value);
      }
      catch (EngineException ex) {
        throw ex;
      }
    }
    public int GetMailPort()
    {
      return base.GetRemotePort();
    }
    public void SetMailPort(int value)
    {
      SetRemotePort(value);
    }
    public string GetFromAddress()
    {
      return fromAddress;
    }
    public void SetFromAddress(string value)
    {
      fromAddress = value != null ? value : "";
    }
    public void SetToAddress(string value)
    {
      // Kind 0 marks To recipients; Cc and Bcc use 1 and 2, the same codes SendMessage's stop
      // flags test.
      HeaderAccessor.SetRecipients(recipients, value != null ? value : "", 0);
    }
    public string GetToAddress()
    {
      return HeaderAccessor.GetRecipients(recipients, 0);
    }
    public void SetCcAddress(string value)
    {
      HeaderAccessor.SetRecipients(recipients, value != null ? value : "", 1);
    }
    public string GetCcAddress()
    {
      return HeaderAccessor.GetRecipients(recipients, 1);
    }
    public void SetBccAddress(string value)
    {
      HeaderAccessor.SetRecipients(recipients, value != null ? value : "", 2);
    }
    public string GetBccAddress()
    {
      return HeaderAccessor.GetRecipients(recipients, 2);
    }
    public string GetReturnPath()
    {
      return returnPath;
    }
    public void SetReturnPath(string value)
    {
      returnPath = ByteSegments.EmptyIfNull(value);
    }
    public string GetReplyTo()
    {
      return replyTo;
    }
    public void SetReplyTo(string value)
    {
      replyTo = value != null ? value : "";
    }
    public string GetDateHeader()
    {
      if ((dateHeader.Equals("*") && generatedDate.Length > 0)) {
        return generatedDate;
      }
      else return dateHeader;

    }
    public void SetDateHeader(string value)
    {
      // Setting "*" restores automatic generation at the next send.
      dateHeader = value;
    }
    public string GetSubject()
    {
      return subject;
    }
    public void SetSubject(string value)
    {
      subject = value != null ? value : "";
    }
    public virtual string GetOtherHeaders()
    {
      return otherHeaders;
    }
    public void SetOtherHeaders(string value)
    {
      SetOtherHeadersRaw(value);
    }
    protected internal string GetOtherHeadersRaw()
    {
      return otherHeaders;
    }
    protected internal void SetOtherHeadersRaw(string value)
    {
      otherHeaders = IAuthSettings.NormalizeHeaders(value);
    }
    public byte[] GetMessageBytes()
    {
      // Encodes lazily with the codec. An encoding failure yields empty bytes rather than an
      // error.
      if (messageBytes == null) {
        try {
          messageBytes = codec.Encode(messageText);
        }
        catch (EngineException) {
          messageBytes = ClientContext.EmptyBytes;
        }
      }
      return messageBytes;
    }
    public void SetMessageBytes(byte[] value)
    {
      messageBytes = value;
    }
    public string GetMessageText()
    {
      // Bytes, when present, win over messageText. They are decoded with the codec charset,
      // falling back to Latin-1 if decoding fails.
      if (messageBytes != null) {
        try {
          return ByteSegments.Decode(messageBytes, codec.GetCharset());
        }
        catch (EngineException) {
          return ByteSegments.Latin1String(messageBytes);
        }
      }
      else {
        return messageText;
      }
    }
    public void SetMessageText(string value)
    {
      messageText = value != null ? value : "";
      // Clearing the cache makes the next GetMessageBytes encode this new text.
      messageBytes = null;
    }
    public string GetHelloName()
    {
      return helloName;
    }
    public void SetHelloName(string value)
    {
      helloName = value != null ? value : "";
    }
    public bool GetAllowEmptyTo()
    {
      return allowEmptyTo;
    }
    public void SetAllowEmptyTo(bool value)
    {
      allowEmptyTo = value;
    }
    public int GetMaxHeaderLength()
    {
      return maxHeaderLength;
    }
    public void SetMaxHeaderLength(int value)
    {
      // Example: -5 is stored as 0.
      maxHeaderLength = value > 0 ? value : 0;
    }
    public void SendRawCommand(string command)
    {
      // Action 10 connects if needed and sends the command unless it is empty; SendLine checks its
      // reply.
      rawCommand = command != null ? command : "";
      RunAction(10);
    }
    public bool GetUseEhlo()
    {
      return useEhlo;
    }
    public void SetUseEhlo(bool value)
    {
      useEhlo = value;
    }
    
    private void OpenSpoolFile(string path)
    {
      lock (syncRoot) {
        try {
          // Closes any previous spool first, and turns an IO error into 303.
          CloseSpoolFile();
          spoolStream = (MessageStreamAdapter)(System.IO.Stream)new PassthroughStream((System.IO.Stream)(MessageStreamAdapter)new FileOpener(path));
        }
        catch (System.IO.IOException ex) { throw new EngineException(303, ex.Message); }
      }
    }
    private void CloseSpoolFile()
    {
      lock (syncRoot) {
        if (spoolStream != null) {
          try {
            spoolStream.Close();
          }
          catch (System.IO.IOException) { }
          finally {
            // The field is cleared even when Close fails, so later sends go back to the network.
            spoolStream = null;
          }
        }
      }
    }

    public void SetPriority(int value)
    {
      priority = value;
    }
    public int GetPriority()
    {
      return priority;
    }
    public void SetSensitivity(int value)
    {
      sensitivity = value;
    }
    public int GetSensitivity()
    {
      return sensitivity;
    }
    public string GetReturnReceiptTo()
    {
      return returnReceiptTo;
    }
    public void SetReturnReceiptTo(string value)
    {
      returnReceiptTo = ByteSegments.EmptyIfNull(value);
    }
    public int GetImportance()
    {
      return importance;
    }
    public void SetImportance(int value)
    {
      importance = value;
    }
    public string GetMessageId()
    {
      if ((messageId.Equals("*") && generatedMessageId.Length > 0)) {
        return generatedMessageId;
      }
      else return messageId;

    }
    public void SetMessageId(string value)
    {
      // Empty, null and "*" are stored unchanged, and "*" means automatic. Otherwise any leading
      // '<' and trailing '>' characters are stripped and the value rewrapped with a domain from
      // the current fromAddress, so From is best set first. Example: "<<abc>" becomes "abc" before
      // being wrapped again.
      if (value != null && value.Length > 0 && !value.Equals("*")) {
        int start = 0;
        int end = value.Length;
        while (start < value.Length && value[start] == '<') {
          start++;
        }
        while (end > start && value[end - 1] == '>') {
          end--;
        }
        value = ByteSegments.Slice(value, start, end);
        value = "<" + MessageIdGenerator.AddDomain(value, fromAddress) + ">";
      }
      
      messageId = value;
    }
    public string GetDispositionNotificationTo()
    {
      return dispositionNotificationTo;
    }
    public void SetDispositionNotificationTo(string value)
    {
      dispositionNotificationTo = ByteSegments.EmptyIfNull(value);
    }
    
    // -- Event Handlers --
    public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
    {
      if (eventSink != null) eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
    }
    public override void OnConnected(int statusCode, string description)
    {
      // A nonzero status is reported as error 162 instead of being logged.
      if (statusCode == 0) {
        LogTrail(2, "Connected.");
      }
      else {
        ReportError(new EngineException(162, "Error communicating with server."));
      }
    }
    public override void OnDisconnected(int statusCode, string description)
    {
      if (statusCode == 0) {
        LogTrail(2, "Disconnected.");
      }
      else {
        ReportError(new EngineException(162, "Error communicating with server."));
      }
    }
    public override void OnStartTransfer(int direction)
    {
      if (eventSink != null) eventSink.FireStartTransfer(direction);
    }
    public override void HandleTransfer(int direction, long bytesTransferred, byte[] text)
    {
      // The percentage uses the total that SendMessage stores in transferProgress before the data
      // is sent.
      if (eventSink != null) eventSink.FireTransfer(direction, bytesTransferred, transferProgress[direction].Percent(bytesTransferred));
    }
    public override void OnEndTransfer(int direction)
    {
      if (eventSink != null) eventSink.FireEndTransfer(direction);
    }
    public override void FireError(int errorCode, string description)
    {
      if (eventSink != null) eventSink.FireError(errorCode, description);
    }
    public override void LogTrail(int direction, string message)
    {
      if (eventSink != null) eventSink.FirePITrail(direction, message);
    }
    /// <summary>
    /// Receives one EXPN reply line at a time from SendLine.
    /// </summary>
    public virtual void HandleExpand(string address)
    {
      if (eventSink != null) eventSink.FireExpand(address);
    }

    protected internal static byte[] greetingCodeBytes = ByteSegments.Latin1Bytes("220");
    protected internal static byte[] okCodeBytes = ByteSegments.Latin1Bytes("250");
    protected internal static byte[] emptyBytes = ByteSegments.Latin1Bytes("");

  } // MailSender
} // App.Exceptions
