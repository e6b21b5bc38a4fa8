/*
 * Builds and sends a MIME mail message, keeps firewall settings, and parses header parameters.
 * MimeMessageSession keeps the plain-text body in part 0 of a MimeEngine and collects attachments
 * in its own list. On Send it copies the attachments into the engine and encodes the message,
 * either into a temporary file or into the message text, then runs the base action and resets its
 * state. It forwards transfer, status and error events to the host when the host is a
 * ClientEventSink. FirewallSettings refuses changes while connected and rebuilds its authorization
 * token whenever the user or password changes. ContentParameter splits "name=value; ..." lists,
 * handling quotes, RFC 2231 continuations and charset-tagged values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Exceptions
{
/// <summary>
/// Attachments wait in messageParts and reach the engine only during FinalizeMessage. So SetBody
/// and AddAttachment must be called before Send, while no send is in progress.
/// </summary>
internal class MimeMessageSession : MailSender
{
	//The object on which to fire events

	protected ClientEventSink parent;

	/// <summary>
	/// Part 0 is kept for the text body, because SetBody and GetBody address index 0.
	/// FinalizeMessage cuts the engine back to that one part before it appends the attachments.
	/// </summary>
	private MimeEngine mimeMessage;

	/// <summary>
	/// A value of 0 means idle, and 1 while a Send is running. It is read and written under
	/// syncRoot so that two sends cannot overlap.
	/// </summary>
	private int action = 0;
	/// <summary>
	/// Holds the MIME header text produced by encoding, which GetOtherHeaders appends to the base
	/// headers. It is empty when the message has no attachments.
	/// </summary>
	private string messageBody = "";
	/// <summary>
	/// This is set once FinalizeMessage has copied the parts. SetBody and AddAttachment then throw
	/// error 166 until RunMessage clears it in its finally block.
	/// </summary>
	private bool isMessageFinalized = false;

	//The temporary file used for chunking.
	private FileReference temporaryFile = null;

	// message bodies
	private ObjectList messageParts = new ObjectList();					// a collection of message bodies
	/// <summary>
	/// This is only read when SetBody runs, so change it before setting the body. It is ignored for
	/// the ISO-2022-JP charset.
	/// </summary>
	private int messageTextEncoding = 1;			// the default encoding of text parts of the message
	private bool overrideFilename = false;	// whether to use the OverrideFilename values for attachment names

	//constructor
	public MimeMessageSession(object 
    hostObject, object syncObject) : base(hostObject, syncObject)
	{
		// parent is a reference to the host object's callback class.
		if(hostObject is ClientEventSink)
		{
			// When the host does not implement ClientEventSink, parent stays null and every event
			// method below does nothing.
			parent = (ClientEventSink)hostObject;
		}

		mimeMessage = new MimeEngine(null, syncObject);

		// The engine's part limit is 1000; the list kept in messageParts has no limit of its own.
		mimeMessage.SetMaxParts(1000);
		try {
			// This creates the body part at index 0. If the engine throws, the error is swallowed
			// so that construction still succeeds, and GetBody then returns "".
			mimeMessage.GetParts().Add(new MimePart());
		} catch (EngineException) { }
	}

	public override void Dispose(bool disposing)
	{
		if (mimeMessage != null)
		{
		    // The engine is disposed before the base class so that its resources are released
		    // while the session is still valid.
		    mimeMessage.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Properties
	/// <summary>
	/// Handles both reading and assigning a named setting. A query returns the current value, an
	/// assignment returns "", and any other name is passed to the base class. The attachment
	/// settings use the setting's index into messageParts, so they work only after AddAttachment or
	/// AddPart.
	/// </summary>
	protected internal override string ReadSetting(CommandArgs setting)
	{
		int i;
		if (setting.NameIs("MessageTextEncoding"))
		{
		    if (setting.IsQuery())
		    {
		        return Convert.ToString(messageTextEncoding);
		    }
		    else
		    {
		        messageTextEncoding = setting.GetInt();
		    }
		}
		else if (setting.NameIs("OverrideFilename"))
		{
		    if (setting.IsQuery())
		    {
		        return Convert.ToString(GetOverrideFilename());
		    }
		    else
		    {
		        SetOverrideFilename(setting.GetBool());
		    }
		}
		else if (setting.NameIs("AttachmentType"))
		{
		    i = setting.GetIndex();
		    if (setting.IsQuery())
		    {
		        // The cast assumes every entry in messageParts is an AttachmentPart, which holds
		        // because AddPart only accepts that type.
		        return ((AttachmentPart)messageParts.ElementAt(i)).GetContentType();
		    }
		    else
		    {
		        ((AttachmentPart)messageParts.ElementAt(i)).SetContentType(setting.GetValue());
		    }
		}
		else if (setting.NameIs("AttachmentEncoding"))
		{
		    i = setting.GetIndex();
		    if (setting.IsQuery())
		    {
		        return Convert.ToString(((AttachmentPart)messageParts.ElementAt(i)).GetEncodingCode());
		    }
		    else
		    {
		        ((AttachmentPart)messageParts.ElementAt(i)).SetEncodingIndex(setting.GetInt());
		    }
		}
		else
		{
		    return base.ReadSetting(setting);
		}
		return "";
	}

	/// <summary>
	/// Adds a plain text part to the message.
	/// </summary>
	public void AddAttachment(string fileName)
	{
		if (isMessageFinalized) { throw new EngineException(166, "Busy performing current action."); }

		// The content type and other fields start out empty and can be set later through the
		// indexed AttachmentType and AttachmentEncoding settings.
		AddPart(new AttachmentPart(fileName, "", null, ""));
	}

	#endregion


	#region Methods

	/// <summary>
	/// Processes all message parts and content.
	/// </summary>
	public override void Send()
	{
		// Send is synchronous: it returns only after the message is prepared, the action has run
		// and the cleanup in RunMessage is done.
		RunMessage(1);
	}

	public void CancelAction()
	{
		// Calls Interrupt whether or not a send is running; it does not touch the action flag.
		RunMessage(0);
	}


	/// <summary>
	/// Whether no action is currently in progress.
	/// </summary>
	public bool IsIdle()
	{
		return (action == 0);
	}


	protected internal override void ResetState()
	{
		// Only the attachment list is cleared. The body held in part 0 of the engine survives a
		// reset.
		if (messageParts != null) messageParts.Clear();
		base.ResetState();
	}
	//Return true for RFC.
	protected internal virtual bool ShouldEncode()
	{
		 // Subclasses may return false to build the encoded message in memory instead of in a
		 // temporary file.
		 return true;
	}

	//The method called internally to actually process the message.
	protected internal void PrepareMessage()
	{
		// Running this twice is harmless: once the message is finalized it does nothing until
		// RunMessage clears the flag.
		if (!isMessageFinalized) FinalizeMessage(ShouldEncode());
	}

	private void FinalizeMessage(bool asRFC)
	{

		int i;
		AttachmentPart att;

		if (isMessageFinalized)
		{
		    throw new EngineException(166, "Busy performing current action.");
		}

		// Dropping back to one part removes the attachments added by an earlier send, so sending
		// again does not duplicate them.
		mimeMessage.SetPartCount(1);

		ObjectList atts = mimeMessage.GetParts();
		for (i = 0; i < GetPartCount(); i++)
		{
		    att = (AttachmentPart)messageParts.ElementAt(i);
		    if (overrideFilename)
		    {
		        // With OverrideFilename on, the attachment's name replaces its file name before
		        // encoding.
		        att.SetFileName(att.GetName());
		    }
		    atts.Add(att);
		}

		// With no attachments the message goes out as plain text, and no MIME header text is
		// added.
		if (GetPartCount() > 0)
		{
		    if (asRFC)
		    {
		        // The engine is pointed at a temporary file path and runs action 3. Its header
		        // text goes into messageBody, and the same path is passed to SetAttachedFile after
		        // a short preamble text.
		        temporaryFile = FileReference.CreateTempFile("ipw", "tmp");
		        mimeMessage.SetMessage(ByteSegments.Latin1Bytes(temporaryFile.GetPath()));
		        mimeMessage.DoAction(3);
		        this.messageBody = mimeMessage.GetHeaderText();
		        SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
		        SetAttachedFile(temporaryFile.GetPath());
		    }
		    else
		    {
		        // Here the encoded message is decoded with the current codec charset and appended
		        // after the preamble, so no temporary file is created.
		        mimeMessage.EncodeToString();
		        messageBody = mimeMessage.GetHeaderText();
		        SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n" + ByteSegments.Decode(mimeMessage.GetMessage(), codec.GetCharset()));
		    }
		}
		else
		{
		    // Clearing messageBody stops GetOtherHeaders from repeating the MIME headers of an
		    // earlier send.
		    this.messageBody = "";
		    SetMessageText(GetBody());
		    SetAttachedFile("");
		}
		isMessageFinalized = true;
	}


	/// <summary>
	/// A request of 0 interrupts and 1 sends; any other value does nothing.
	/// </summary>
	private void RunMessage(int request)
	{
		if (request == 0)
		{
		    Interrupt();
		}
		else if (request == 1)
		{
		    lock (syncRoot)
		    {
		        // Checking and setting the flag in the same lock makes a second concurrent Send
		        // throw error 166 instead of running alongside the first.
		        if (action != 0)
		        {
		            throw new EngineException(166, "Busy performing current action.");
		        }
		        
		        this.ReleaseConnection();
		        
		        action = request;
		    }
		    
		    try
		    {
		        this.PrepareMessage();
		        RunAction(3);
		    }
		    finally
		    {
		        // The cleanup runs even when preparing or sending fails, so the session can always
		        // be edited and sent again afterwards.
		        this.isMessageFinalized = false;
		        if (temporaryFile != null)
		        {
		            try
		            {
		                // A failed delete is only reported through ReportError, so an exception
		                // already thrown from the try block is not replaced by it.
		                temporaryFile.Delete();
		            }
		            catch (Exception)
		            {
		                this.ReportError(new EngineException(304, "Could not delete temporary file \"" + temporaryFile.GetFileName() + "\"."));
		            }
		            temporaryFile = null;
		        }
		        
		        lock (syncRoot)
		        {
		            // The flag is cleared last, under the same lock, so a new Send is accepted
		            // only after the temporary file is gone.
		            action = 0;
		        }
		    }
		}
	}

	


	public override string GetOtherHeaders()
	{
		// After finalization messageBody holds the MIME header text; otherwise it is empty and
		// only the base headers are returned.
		return base.GetOtherHeaders() + this.messageBody;
	}

    /// <summary>
    /// A list of the message parts for this message.
    /// </summary>
    public ObjectList GetParts()
    {
        // This returns the live list, so changes made through it affect the next Send.
        return messageParts;
    }

    /// <summary>
    /// The number of message parts for this message.
    /// </summary>
    public int GetPartCount()
    {
        return messageParts.Size();
    }

	/// <summary>
	/// Determines whether to use the OverrideFilename values when encoding attachment
	///  names for email transport.
	/// </summary>
    public bool GetOverrideFilename()
    {
        return overrideFilename;
    }

    public void SetOverrideFilename(bool value)
    {
        overrideFilename = value;
    }

    public void AddPart(AttachmentPart part)
    {
        messageParts.Add(part);
    }

    public string GetBody()
    {
        try
        {
            // Decodes part 0 with the current codec charset. If the engine throws, the result is
            // "".
            return ByteSegments.Decode(mimeMessage.GetPartContent(0), codec.GetCharset());
        }
        catch (EngineException)
        {
            return "";
        }
    }

    /// <summary>
    /// Sets the plain text body of the message.
    /// </summary>
    public void SetBody(string text)
    {
        if (isMessageFinalized)
        {
            throw new EngineException(166, "Busy performing current action.");
        }
        // For ISO-2022-JP, encoding 0 is forced and messageTextEncoding is ignored. For other
        // charsets the charset parameter is written only when one is set.
        if (ByteSegments.EqualsIgnoreCase("ISO-2022-JP", codec.GetCharset()))
        {
            mimeMessage.SetPartEncoding(0, 0);
            mimeMessage.SetPartParameters(0, "charset=\"" + codec.GetCharset() + "\"");
        }
        else
        {
            if (codec.GetCharset().Length > 0)
            {
                mimeMessage.SetPartParameters(0, "charset=\"" + codec.GetCharset() + "\"");
            }            
            mimeMessage.SetPartEncoding(0, messageTextEncoding);
        }
        mimeMessage.SetPartContentType(0, "text/plain");
        // A null text stores an empty body instead of failing in Encode.
        mimeMessage.SetPartData(0, text == null ? ClientContext.EmptyBytes : codec.Encode(text));
    }
	#endregion

	#region Event Firing Methods

	public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
	{
		// The detail argument is not passed on; only the event, the code and the description reach
		// the host.
		if (parent != null) parent.FireConnectionStatus(connectionEvent, statusCode, description);
	}

	public override void LogTrail(int direction, string message)
	{
		if (parent != null) parent.FirePITrail(direction, message);
	}

	public override void OnStartTransfer(int direction)
	{
		if (parent != null) parent.FireStartTransfer(direction);
	}

	public override void HandleTransfer(int direction, long bytesTransferred, byte[] text)
	{
		// The raw bytes in text are not forwarded. The host receives a percentage computed by
		// transferProgress for that direction.
		if (parent != null) parent.FireTransfer(direction, bytesTransferred, transferProgress[direction].Percent(bytesTransferred));
	}

	public override void OnEndTransfer(int direction)
	{
		if (parent != null) parent.FireEndTransfer(direction);
	}

	public override void FireError(int errorCode, string description)
	{
		if (parent != null) parent.FireError(errorCode, description);
	}

	#endregion

	
}
internal sealed class FirewallSettings : SettingsBase
{

    /// <summary>
    /// Set through SetConnected. While it is true, every setter throws error 211.
    /// </summary>
    private bool isConnected = false;	// used internally in Set calls for Firewall | Internet::isConnected

    /// <summary>
    /// CreateAuthorization derives this from the user and password, but SetAuthorization may also
    /// set it directly. A direct value is overwritten the next time the user or password changes.
    /// </summary>
    private string firewallAuth = "";
    private string firewallHost = "";
    private string firewallPassword = "";
    private int firewallPort = 0;
    private int firewallType = 0;
    private string firewallUser = "";
    private bool autoDetect = false;
    private string proxyServer = "";
    private string proxyUser = "";

    public FirewallSettings()
    {
    }
    /// <summary>
    /// A computed HTTP authorization token.
    /// </summary>
	public string GetAuthorization()
	{
		return firewallAuth;
	}

	/// <summary>
	/// Name or IP address of firewall (optional).
	/// </summary>
	public string GetHost()
	{
		return firewallHost;
	}
	/// <summary>
	/// Password for firewall (optional).
	/// </summary>
	public string GetPassword()
	{
		return firewallPassword;
	}

	/// <summary>
	/// Firewall port (optional).
	/// </summary>
	public int GetPort()
	{
		return firewallPort;
	}
	/// <summary>
	/// Firewall type.
	/// </summary>
	public int GetProxyType()
	{
		return firewallType;
	}
	/// <summary>
	/// User ID for firewall (optional).
	/// </summary>
	public string GetUser()
	{
		return firewallUser;
	}

	/// <summary>
	/// Determine whether firewall settings are detected automatically or provided explicitly.
	/// </summary>
	public bool GetAutoDetect()
	{
		return this.autoDetect;
	}
	/// <summary>
	/// Indicates which proxy server was used to connect to the Internet.
	/// </summary>
	public string GetProxyUrl()
	{
		return proxyServer;
	}

	/// <summary>
	/// User identification for proxy server.
	/// </summary>
	public string GetProxyNote()
	{
		return proxyUser;
	}

    /// <summary>
    /// A computed HTTP authorization token.
    /// </summary>
	public void SetAuthorization(string value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall Authorization while connected.");
		}
		// A null value is stored as "", so the length checks elsewhere never see null.
		firewallAuth = value == null ? "" : value;
	}

	/// <summary>
	/// Name or IP address of firewall (optional).
	/// </summary>
	public void SetHost(string value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall Host while connected.");
		}
		firewallHost = value == null ? "" : value;
	}
	/// <summary>
	/// Password for firewall (optional).
	/// </summary>
	public void SetPassword(string value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall Password while connected.");
		}
		firewallPassword = value == null ? "" : value;
		// The token is rebuilt right away, so the stored token always reflects the current
		// password.
		CreateAuthorization();
	}

	/// <summary>
	/// Firewall port (optional).
	/// </summary>
	public void SetPort(int value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall Port while connected.");
		}
		firewallPort = value;
	}

	/// <summary>
	/// Firewall type.
	/// </summary>
	public void SetProxyType(int value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall Type while connected.");
		}
		firewallType = value;
		// A default port is filled in only while the port is still 0. For example, SetProxyType(1)
		// gives port 80, and any other type gives 1080. If the port was already set, say to 8080,
		// it stays unchanged, including on later type changes.
		if (firewallPort == 0)
		{
		    firewallPort = (value == 1 ? 80 : 1080);
		}
	}

	/// <summary>
	/// User ID for firewall (optional).
	/// </summary>
	public void SetUser(string value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall User while connected.");
		}
		firewallUser = value == null ? "" : value;
		CreateAuthorization();
	}

	/// <summary>
	/// Determine whether firewall settings are detected automatically or provided explicitly.
	/// </summary>
	public void SetAutoDetect(bool value)
	{
		if (isConnected)
		{
		    throw new EngineException(211, "Cannot change Firewall AutoDetect while connected.");
		}
		autoDetect = value;
	}

	/// <summary>
	/// With both user and password empty, the token is "". Otherwise the Latin-1 bytes of
	/// "user:password" are run through a ByteEncoder with format 1 and action 2. For example, user
	/// "a" with an empty password encodes "a:". An encoder failure is ignored, and the token is
	/// then whatever GetEncoded returns.
	/// </summary>
	private void CreateAuthorization()
	{
		if (firewallUser.Length == 0 && firewallPassword.Length == 0)
	    {
	        firewallAuth = "";
	        return;
	    }

		ByteEncoder c = new ByteEncoder(null, new Object());
		c.format = 1;
		c.SetDecoded(ByteSegments.Latin1Bytes(firewallUser + ":" + firewallPassword));
		try
		{
		    c.DoAction(2);
		}
		catch (EngineException)
		{
		}
		firewallAuth = ByteSegments.Latin1String(c.GetEncoded());
	}

	public void SetConnected( bool value)
	{
		// Set by the owning connection code; this is the only way to lift the setter lock.
		isConnected = value;
	}

}
/// <summary>
/// Holds a group name, the first and last article numbers and a posting flag. Clone makes a
/// memberwise copy, and since all fields are strings or value types, the copy shares no changeable
/// state.
/// </summary>
internal sealed class ServerInfo : SettingsBase
{
	private string group;
	private int firstArticle;
	private int lastArticle;
	private bool canPost;

	public ServerInfo(string group, int firstArticle, int lastArticle, bool canPost) 
	{
		this.group = group;
		this.firstArticle = firstArticle;
		this.lastArticle = lastArticle;
		this.canPost = canPost;
	}

	public ServerInfo() 
	{
		group = "";
		firstArticle = 0;
		lastArticle = 0;
		canPost = false;
	}

	public string GetGroup()
	{
		return group;
	}

	public int GetFirstArticle()
	{
		return firstArticle;
	}

	public int GetLastArticle()
	{
		return lastArticle;
	}

	public bool CanPost()
	{
		return canPost;
	}

	public override object Clone()
	{
		return MemberwiseClone();
	}
}
internal sealed class HeaderValue: SettingsBase
{
    /// <summary>
    /// Chains to the two-argument constructor, so a default header has an empty name and an empty
    /// value.
    /// </summary>
    public HeaderValue() : this("", "") {}
    
    private string name = "";
    private string value = "";

    public HeaderValue(string name, string value) 
    {
        this.name = name;
        this.value = value;
    }

    public void SetName(string name)
    {
        this.name = name;
    }
    public string GetName()
    {
        return name;
    }

    public void SetValue(string value)
    {
        this.value = value;
    }
    public string GetValue()
    {
        return value;
    }

    /// <summary>
    /// Appends a value, separated from the existing value by a space.
    /// </summary>

    public void AppendValue(string text)
    {
        // A space is added only when a value already exists. For example, appending "a" and then
        // "b" gives "a b", with no leading space.
        if (value.Length > 0)
        {
            value += " ";
        }
        value += text;
    }

    /// <summary>
    /// When separate is false, the token is joined without a space. For example, value "a" plus
    /// token "=" gives "a=".
    /// </summary>
    public void AppendToken(string token, bool separate)
    {
        if (value.Length > 0 && separate)
        {
            value += " ";
        }

        value += token;
    }

    /// <summary>
    /// The header name is compared without regard to case.
    /// </summary>
    public bool HasName(string headerName)
    {
        return ByteSegments.EqualsIgnoreCase(headerName, name);
    }

}
internal sealed class ContentParameter
{
    /// <summary>
    /// These are filled only for extended values of the form charset'language'text, and are used
    /// when percent escapes are decoded.
    /// </summary>
    private string encoding;
    private string encodingLanguage;

    /// <summary>
    /// Extracts a range of characters, optionally trimming whitespace and surrounding quotes.
    /// </summary>
    private static String Extract(char[] chars, int from, int to, bool trim, bool unquote)
    {
        // The range runs from from up to, but not including, to. Each quote is stripped on its
        // own, so a stray leading quote in "abc gives abc. For example, the text  "x"  with its
        // surrounding spaces becomes x.
        if (trim)
        {
            while (from < chars.Length
             && Char.IsWhiteSpace(chars[from]))
                ++from;
            while (to > from
             && Char.IsWhiteSpace(chars[to - 1]))
                --to;
        }
        if (unquote)
        {
            if (from < to && chars[from] == '"')
                ++from;
            if (from < to && chars[to - 1] == '"')
                --to;
        }
        return new String(chars, from, to - from);
    }

    public static ObjectList ParseParameters(String rawvalue)
    {
        // The semicolon is the separator used between parameters in header fields.
        return SplitParameters(rawvalue, ';');
    }

    /** Decode 8bit data covered by RFC 2231.
     */
    private static String DecodePercent(string rawvalue, string encoding, string language)
    {
        // Each % takes the next two bytes, turns them into one byte through ByteEncoder.HexByte
        // and skips them. The collected bytes are then decoded with the given charset, so "a%41"
        // yields a followed by the byte 0x41.
        byte[] raw = ByteSegments.Latin1Bytes(rawvalue);
        ByteBuffer result =
         new ByteBuffer();
        result.SetCharset(encoding);
        for (int from = 0;
             from < raw.Length;)
        {
            byte b = raw[from++];
            if ('%' == b)
            {
                b = ByteEncoder.HexByte(raw, from);
                from += 2;
            }
            result.AppendByte((int)b);
        }
        return result.Decode();
    }

    /**
     * Parse a header field value.
     * Values are ended by the given separator.
     * Accounts for <a href="http://tools.ietf.org/html/rfc2231#section-4.1">RFC 2231</a>.
     */
    public static ObjectList SplitParameters(string rawvalue, char separator)
    {
        // The text is split into name/value pairs, then RFC 2231 continuation segments are merged,
        // and only after that are extended values decoded.
        ObjectList result = new ObjectList();
        // State 0 looks for the '=' that ends a name. State 1 reads the value up to the next
        // separator outside quotes.
        int state = 0;
        int state_from = 0;
        int state_to = 0;
        string attribute = "";
        string value = "";
        bool inquote = false;
        char[] chars = new char[0];

        if (null != rawvalue && rawvalue.Length > 0)
        {
            chars = rawvalue.ToCharArray();
        }

        for (state_from = state_to = 0; state_to < chars.Length; ++state_to)
        {
            char c = chars[state_to];
            switch (state)
            {
                case 0: // Pre-FIELD
                	// Text before a separator with no '=' is dropped. For example, in "a; b=1"
                	// only b=1 is kept.
                	if (c == separator) {
                		state_from = state_to + 1;
                	} else if (c == '=') {
                	    attribute = Extract(chars, state_from, state_to, true, false);
                	    state_from = state_to + 1;
                        state = 1;
                	}
                    break;

                case 1: // Pre-VALUE
                    // Quotes toggle inquote, so a separator inside quotes stays in the value. For
                    // example, a="x;y"; b=2 gives a with value x;y and b with value 2.
                    if (c == '"') 
                        inquote = !inquote;
                    else if (c == separator && !inquote) 
                    {
                        value = Extract(chars, state_from, state_to, true, true);
                        result.Append(new ContentParameter(attribute, value));
                        state_from = state_to + 1;
                        state = 0;
                    }
                    break;
            }
        }
        // The last value usually has no separator after it, so it is stored here. A name with no
        // '=' at the end is dropped.
        if (state == 1)
        {
            value = Extract(chars, state_from, state_to, true, true);
            result.Append(new ContentParameter(attribute, value));
        }

        string rfc2231 = "";
        string rfc2231lang = "";
        string rfc2231enc = "";
        ContentParameter aggre = null;
        for (int count = 0; count < result.Size(); ++count)
        {
            ContentParameter anything = (ContentParameter)result.ItemAt(count);
            attribute = anything.GetName();
            value = anything.GetValue();

            // A "*0" at a position after the start opens a continuation group. For title*0*, loc
            // is 5, the prefix becomes title*, and the parameter is renamed title.
            int loc = attribute.IndexOf("*0");
            if (loc > 0) {
                rfc2231    = ByteSegments.Slice(attribute, 0, loc + 1);
                aggre      = anything;
                anything.SetName(ByteSegments.Slice(attribute, 0, loc));
            }
            // The test uses the original attribute, so title*0* also counts as extended. A value
            // such as UTF-8'en'a%20b gives encoding UTF-8, language en and value a%20b. The value
            // is flagged for decoding even when no charset prefix is present.
            if (attribute.EndsWith("*")) {
                if (loc < 0) {
                    anything.SetName(ByteSegments.Slice(attribute, 0, attribute.Length - 1));
                }
                int p1 = value.IndexOf('\'', 0);
                int p2 = value.IndexOf('\'', p1 + 1);
                if (p1 > 0 && p2 > p1) {
                    rfc2231enc  = ByteSegments.Slice(value, 0, p1);
                    rfc2231lang = ByteSegments.Slice(value, p1 + 1, p2);
                    value       = ByteSegments.Slice(value, p2 + 1);
                    anything.encoding = rfc2231enc;
                    anything.encodingLanguage = rfc2231lang;
                }
                anything.needDecoding = true;
                anything.SetValue(value);
            }
            // A following segment such as title*1* is appended to the group's first parameter and
            // removed. --count then revisits the index the next item slid into. A name outside the
            // prefix closes the group, and the same item is checked again with no group open.
            if (null != aggre && loc < 0) {
                if (attribute.StartsWith(rfc2231)) {
                    aggre.SetValue(aggre.GetValue() + value);
                    result.RemoveItemAt(count);
                } else {
                    aggre    = null;
                    rfc2231  = "";
                }
                --count;
            }
        }
        // Decoding runs after merging, so an escape split across two segments is decoded as a
        // whole.
        for (int count = 0; count < result.Size(); ++count)
        {
            ContentParameter param = (ContentParameter)result.ItemAt(count);
            if (param.needDecoding) param.DecodeValue();
        }
        return result;
    }

    /**
     * Find an attribute in a field value.
     */
    public static string FindValue(ObjectList fieldValue, string attribute)
    {
        // Returns the first name that matches without regard to case, or "" when none matches. A
        // missing parameter therefore looks the same as an empty one.
        for (int count = 0; count < fieldValue.Size(); ++count)
        {
            ContentParameter attr = (ContentParameter)fieldValue.ItemAt(count);
            if (attr.MatchesName(attribute))
            	return attr.GetValue();
        }
        return "";
    }

    private string attr = "";
    private string value = "";
    private bool needDecoding = false;

    public ContentParameter(string attr, string value)
    {
    	this.attr  = attr;
    	this.value = value;
    }

    public void SetName(string attr)
    {
    	this.attr  = attr;
    }

    public string GetName()
    {
    	return attr;
    }

    public void SetValue(string value)
    {
    	this.value = value;
    }

    public string GetValue()
    {
    	return value;
    }

    public bool MatchesName(string item)
    {
    	return ByteSegments.EqualsIgnoreCase(item, attr);
    }

    public override string ToString()
    {
    	// Gives, for example, charset="utf-8".
    	return attr + "=\"" + value + "\"";
    }

    private void DecodeValue()
    {
        // Only values flagged as extended are percent-decoded; plain values are left as they are.
        if (!needDecoding) return;
        // decode percent encoded string. rfc2231.
        value = DecodePercent(value, encoding, encodingLanguage);
    }
}
}
