using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;

using System.Security.Cryptography.X509Certificates;

using App.Exceptions;

namespace nsoftware.ValroNix {
  /// <summary>
  /// The Snntp component communicates with an NNTP news server on the Internet.
  /// </summary>
  /// <remarks>
  /// The Snntp component can communicate with an NNTP news server on the internet.
  /// </remarks>
	[DefaultEvent("OnTransfer")]
	[LicenseProvider(typeof(SnntpExtraValues))]
  public class Snntp : System.ComponentModel.Component, IConnectionEventSink, ISecureEventSink, IEventSource, IComponentOptions {
		/// <summary>
		/// Engine that does all protocol, certificate and S/MIME work. Every public member forwards
		/// to it, and nothing here stops it being used after Dispose.
		/// </summary>
		private NntpEngine obj;
		/// <summary>
		/// Lock held by the Fire* methods while they wait on a marshalled handler. It is created
		/// once here and is not replaced when SyncRoot is set, because SyncRoot goes to the engine
		/// instead.
		/// </summary>
		private object syncObj;
		/// <summary>
		/// Runtime licence key. It is null until supplied to the constructor, set through
		/// RuntimeLicense, or fetched lazily by the RuntimeLicense getter.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Licence granted by LicenseManager.Validate. It is held only so MyDispose can dispose it.
		/// </summary>
		private System.ComponentModel.License lob;
		/// <summary>
		/// Control that event handlers are marshalled through. When null, handlers run on whatever
		/// thread raised the event.
		/// </summary>
		private System.Windows.Forms.Control invoker;
		/// <summary>
		/// Shared by every instance because LockContext and UnlockContext must be given the same
		/// object. UnlockContext with a different object throws.
		/// </summary>
		private static readonly object licenseManagerLock = new object();

		/// <summary>
		/// Always returns null here, so GetHttpContext also returns null.
		/// </summary>
		private static object GetHttpContextBase() {
			return null;
		}

		/// <summary>
		/// Any exception from the lookup is turned into null, so the constructor treats a failed
		/// lookup the same as having no HTTP context.
		/// </summary>
		private static object GetHttpContext() {
			try {
				return GetHttpContextBase();
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Creates an instance of Snntp.
		/// </summary>
		#region RuntimeLicense Saved/Designer
		public Snntp() : this(null, null) {}
		public Snntp(string rtk) : this(null, rtk) {}
		public Snntp(System.ComponentModel.IContainer container) : this(container, null) {}
		/// <summary>
		/// Set once a licence check has succeeded. Every public method checks it first and
		/// validates lazily while it is false.
		/// </summary>
		private bool rtk_pass = false;
		/// <summary>
		/// All other constructors funnel here. It adds the component to the container, applies
		/// engine defaults, then runs the licence check. A licence failure on the
		/// LicenseKeyStore.Validate or LicenseManager.Validate path escapes from the constructor.
		/// </summary>
		public Snntp(System.ComponentModel.IContainer container, string rtk)

		{
			// The container is added before anything else, so the component stays registered even
			// if the licence check below throws.
			if (container != null) container.Add(this);
			try {
				// The lock is created before the engine because the engine is handed the same
				// object.
				syncObj = new object();
				
				// The engine receives this instance as its event sink, so the Fire* methods below
				// can be called from the moment it exists.
				obj = new NntpEngine(this, syncObj);
				// Each default set here must equal the DefaultValue attribute on the matching
				// property. If the two disagree, the designer persists or omits the property
				// wrongly.
				obj.SetArticleId("");
				obj.SetCurrentGroup("");
				// These match DefaultValue("3DES"), true, false and DefaultValue("SHA1") on
				// EncryptingAlgorithm, IncludeCertificate, IncludeChain and SigningAlgorithm.
				obj.SetEncryptingAlgorithm("3DES");
				obj.SetIncludeCertificate(true);
				obj.SetIncludeChain(false);
				obj.SetNewsServer("");
				obj.SetPassword("");
				obj.SetSigningAlgorithm("SHA1");
				// Stored as an int, so the enum values must line up with the engine's numbering.
				obj.SetSslStartMode((int)SnntpSSLStartModes.sslNone);
				// Matches DefaultValue(60) on Timeout, which reads the value back through
				// GetTimeout.
				obj.SetConnectionTimeout(60);
				obj.SetUserName("");
			}
			catch (EngineException) { 
			}
			// A runtime licence found in the client context short-circuits every other check.
			if (ClientContext.HasRuntimeLicense())
				rtk_pass = true;
			else
			{
				// An explicit key is stored before validation, so it is kept even if Validate
				// throws. In that case rtk_pass stays false.
				if (rtk != null)
				{
					this.rtk = rtk;
					// The constant 25 and the type together identify this component to the key
					// store. The same pair is passed in every public method, so change them all
					// together.
					LicenseKeyStore.Validate(25, typeof(Snntp), rtk);
					rtk_pass = true;
				}
				else
				{
					// This path runs only when an HTTP context exists and LicenseManager reports
					// runtime usage. Validation errors on it are swallowed and lob is left null.
					if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
						// CurrentContext is process-wide. Locking on the LicenseManager type keeps
						// two constructors from swapping it at the same time.
						lock (typeof(LicenseManager)) {
							LicenseContext oldContext = LicenseManager.CurrentContext;
							try {
								// Validation is forced through a fresh RuntimeLicenseContext
								// rather than whatever context the host has installed.
								LicenseManager.CurrentContext = new RuntimeLicenseContext();
								// Locking stops other code from replacing CurrentContext while
								// Validate runs.
								LicenseManager.LockContext(licenseManagerLock);
								LicenseManager.Validate(typeof(Snntp), this);
							}
							catch(System.Exception) { 
							}
							finally {
								// The unlock must come before restoring the old context. Setting
								// CurrentContext while it is locked throws.
								LicenseManager.UnlockContext(licenseManagerLock);
								// Restores the caller's context even when Validate throws, so the
								// host's licensing state is unchanged afterwards.
								LicenseManager.CurrentContext = oldContext;
							}
						}
					}
					else
						lob = LicenseManager.Validate(typeof(Snntp), this);
				}
			}
		}		

		/// <summary>
		/// Releases the licence and the engine. It is reached only from Dispose(bool).
		/// </summary>
		void MyDispose()
		{
			// lob is cleared after disposal, so a second Dispose does not dispose the licence
			// again.
			if (lob != null) 
			{
				lob.Dispose();
				lob = null;
			}
			// obj is not cleared, so every Dispose call reaches obj.Dispose.
			if(obj != null)
				obj.Dispose();

		}
		#endregion
		#region RuntimeLicense

		[Browsable(false), DefaultValue(""),
		Description("Runtime license key (derived automatically from the development license).")]
		[Category("SNNTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			// A non-empty cached key is returned without consulting the key store again.
			get { 
				// An empty string is treated like null, so it triggers a fresh lookup rather than
				// being returned.
				if (rtk != null && rtk.Length > 0)
					return rtk;
				try
				{
					int ret = 0;
					// The fetched key is cached in rtk, so later reads and the public-method
					// licence checks use it. The ret out-value is not used.
					this.rtk = LicenseKeyStore.b(25, typeof(Snntp), ref ret);
				}
				catch (System.Exception) {}
				// Never returns null. With no key available, even after a failed lookup, the
				// result is "".
				return rtk == null? "" : rtk;
			}
			set { 
				// Null and "" are ignored, so designer code that writes back an empty value cannot
				// erase a key already obtained.
				if (value != null && value.Length > 0)
					rtk = value;
				// "-" is the only way to clear the key. It is first stored by the line above, then
				// replaced with null here, so the next get performs a fresh lookup.
				if (value == "-")
					rtk = null;
			}
		}
		
		
		/// <summary>
		/// Both branches of disposing release the engine and licence, not only the managed branch.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The finally block guarantees base.Dispose runs, which removes the component from its
			// container, even if the engine's Dispose throws.
			try
			{
				MyDispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		#endregion

		#region Constructors and Destructors

		[Editor(typeof(AboutSnntpTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[ParenthesizePropertyName(true)]
		[DefaultValue("IP*Works! S/MIME V9 - www.componentvendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About
		{
			// Read-only in effect. The getter returns a fixed build string.
			get
			{
				return "IP*Works! S/MIME V9 [Build 5962]";
			}
			// The empty setter lets the designer and the property grid assign the value without
			// error. The assignment has no effect.
			set { }
		}
	#endregion

	#region Events

	/// <summary>
	/// Fired to indicate changes in connection state.
	/// </summary>
	/// <remarks>
	/// The component will fire this event to indicate changes in the connection
	/// state, including every step of the SSL handshake.
	/// 
	/// </remarks>
	[Description("Fired to indicate changes in connection state.")]
	public event Snntp.OnConnectionStatusHandler OnConnectionStatus;
	public delegate void OnConnectionStatusHandler(object sender, SnntpConnectionStatusEventArgs e);

	/// <summary>
	/// Fired when the article text completes transferring.
	/// </summary>
	/// <remarks>
	/// This event is fired when the article text has finished being transferred, i.e.
	///  the server has sent or acknowledged a sequence of characters that represents
	///  the end of an article.
	/// 
	/// This event shows if the server is sending/receiving an article.
	/// <i>Direction</i> is <b>0</b> if the server is receiving articles (posting), and <b>1</b> 
	/// if sending.
	/// 
	/// Use this event in conjunction with Snntp.OnStartTransfer and Snntp.OnTransfer to
	///  track the progress of the article transfer.
	/// 
	///  Note that the transfer can go in either direction and that there may be several 
	/// 	transfers during a single session.
	/// 
	/// </remarks>
	[Description("Fired when the article text completes transferring.")]
	public event Snntp.OnEndTransferHandler OnEndTransfer;
	public delegate void OnEndTransferHandler(object sender, SnntpEndTransferEventArgs e);

	/// <summary>
	/// Information about errors during data delivery.
	/// </summary>
	/// <remarks>
	/// The component will fire the OnError event if it encounters an error while sending and receiving data.
	/// 
	/// </remarks>
	[Description("Information about errors during data delivery.")]
	public event Snntp.OnErrorHandler OnError;
	public delegate void OnErrorHandler(object sender, SnntpErrorEventArgs e);

	/// <summary>
	/// Fired while group data transfers (during group listings).
	/// </summary>
	/// <remarks>
	///  The component will fire this event for each group returned by ListGroups and ListNewGroups.
	/// 
	/// </remarks>
	[Description("Fired while group data transfers (during group listings).")]
	public event Snntp.OnGroupListHandler OnGroupList;
	public delegate void OnGroupListHandler(object sender, SnntpGroupListEventArgs e);

	/// <summary>
	/// Fired for each line of article overview data (during group overviews).
	/// </summary>
	/// <remarks>
	/// The component will fire this event for each article returned by GroupOverview.
	/// 
	/// </remarks>
	[Description("Fired for each line of article overview data (during group overviews).")]
	public event Snntp.OnGroupOverviewHandler OnGroupOverview;
	public delegate void OnGroupOverviewHandler(object sender, SnntpGroupOverviewEventArgs e);

	/// <summary>
	/// Fired for each line of group search data (during group searches).
	/// </summary>
	/// <remarks>
	/// The component will fire this event for each line returned by GroupSearch containing the search pattern.
	/// 
	/// </remarks>
	[Description("Fired for each line of group search data (during group searches).")]
	public event Snntp.OnGroupSearchHandler OnGroupSearch;
	public delegate void OnGroupSearchHandler(object sender, SnntpGroupSearchEventArgs e);

	/// <summary>
	/// Fired for every article header being retrieved during article retrieval.
	/// </summary>
	/// <remarks>
	/// The component will fire this event for every non multiline field in the header of an article.
	/// 
	/// </remarks>
	[Description("Fired for every article header being retrieved during article retrieval.")]
	public event Snntp.OnHeaderHandler OnHeader;
	public delegate void OnHeaderHandler(object sender, SnntpHeaderEventArgs e);

	/// <summary>
	/// Traces the commands sent to the news server, and the respective replies.
	/// </summary>
	/// <remarks>
	/// This event is fired when a command is sent to the news server, and again when the news server reply to that command.
	/// 
	/// No security sensitive information and most binary data will be removed or obscured.
	/// 
	/// <i>Direction</i> indicates whether the message is a command sent or a reply received.
	/// 
	/// <i>Message</i> contains the text of the command sent or the reply.
	/// 
	/// </remarks>
	[Description("Traces the commands sent to the news server, and the respective replies.")]
	public event Snntp.OnPITrailHandler OnPITrail;
	public delegate void OnPITrailHandler(object sender, SnntpPITrailEventArgs e);

	/// <summary>
	/// Fired after the server presents its certificate to the client.
	/// </summary>
	/// <remarks>
	/// The OnSSLServerAuthentication event is fired after the server sends its
	/// certificate. Depending on the SSLServerCert property and the event
	/// parameters, different actions should be taken:
	/// 
	/// 1. If no SSLServerCert is specified and Accept is <b>true</b>, the
	/// handshake will continue and a connection will be established with the
	/// server regardless of which certificate it presents.
	/// 
	/// 2. If no SSLServerCert is specified and Accept is <b>false</b>, the
	/// connection attempt will terminate with an error. This is the most secure
	/// option, since nothing is known about the certificate.
	/// 
	/// 3. If Accept is <b>true</b>, the server certificate was accepted by the
	/// system and the handshake will continue.
	/// 
	/// The following parameters are included with the event:
	/// 
	/// <i>CertEncoded</i> is the server certificate.
	/// <i>CertSubject</i> is the name of the certificate holder.
	/// <i>CertIssuer</i> is the certificate issuer.
	/// <i>Status</i> is any message resulting from certificate verification.
	/// 
	/// Upon return, set <i>Accept</i> to <b>false</b> to terminate the connection.
	/// 
	/// </remarks>
	[Description("Fired after the server presents its certificate to the client.")]
	public event Snntp.OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
	public delegate void OnSSLServerAuthenticationHandler(object sender, SnntpSSLServerAuthenticationEventArgs e);

	/// <summary>
	/// Shows the progress of the secure connection.
	/// </summary>
	/// <remarks>
	/// This event is fired for informational purposes to provide the status of the secure connection.
	/// </remarks>
	[Description("Shows the progress of the secure connection.")]
	public event Snntp.OnSSLStatusHandler OnSSLStatus;
	public delegate void OnSSLStatusHandler(object sender, SnntpSSLStatusEventArgs e);

	/// <summary>
	/// Fired when the article text starts transferring.
	/// </summary>
	/// <remarks>
	/// This event is fired when the article text begins to transfer. The direction of the transfer
	/// is indicated by the <i>Direction</i> parameter.
	/// <i>Direction</i> is <b>0</b> if the Snntp.ArticleText is sent to the server, and <b>1</b> if it is
	/// received from the server.
	/// 
	/// </remarks>
	[Description("Fired when the article text starts transferring.")]
	public event Snntp.OnStartTransferHandler OnStartTransfer;
	public delegate void OnStartTransferHandler(object sender, SnntpStartTransferEventArgs e);

	/// <summary>
	/// Fired while the article text gets transferred (to or from the NewsServer ).
	/// </summary>
	/// <remarks>
	/// This event is fired when the contents of Snntp.ArticleText are transferred to or from the server
	/// (while calling the Snntp.PostArticle or Snntp.FetchArticle methods, respectively).
	/// 
	/// <i>BytesTransferred</i> indicates the total number of bytes transferred so far.
	/// <i>PercentDone</i> indicates the percentage of the message text transmitted so far. <i>PercentDone</i>
	/// will always be between 0 and 100.
	/// <i>Text</i> is the contents of the line just transferred.
	/// <i>EOL</i> is <b>true</b> if the end of the article has been transferred.
	/// 
	/// </remarks>
	[Description("Fired while the article text gets transferred (to or from the NewsServer ).")]
	public event Snntp.OnTransferHandler OnTransfer;
	public delegate void OnTransferHandler(object sender, SnntpTransferEventArgs e);

	/// <summary>
	/// If set to a valid Control, all event calls are synchronized through it.
	/// </summary>
	/// <remarks>Set to null to disable invokation.</remarks>
	[DefaultValue(null), Browsable(true),
	Description("If set to a valid Control, all event calls are synchronized through it.")]
	public System.Windows.Forms.Control InvokeThrough {
		// Null disables marshalling. Otherwise every Fire* method uses this control whenever
		// InvokeRequired is true.
		set {
			invoker = value;
		}
		get { return invoker; } 
	}

	/// <summary>
	/// Gets or sets an object that can be used to synchronize access to this component.
	/// </summary>
	/// <remarks>You don't need to synchronize any of this component's methods yourself.
	/// This property can be used to synchronize the component with other threads (for example those
	/// provided by .NET framework classes).</remarks>
	[Browsable(false),
	Description("Gets or sets an object that can be used to synchronize access to this component."),
	DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public object SyncRoot {
		// This goes to the engine only. The syncObj field used by the Fire* methods keeps the
		// object created in the constructor.
		set {
			obj.SetSyncRoot(value);
		}
		get { return obj.GetSyncRoot(); } 
	}

	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "connectionEvent"></param>
	/// <param name = "statusCode"></param>
	/// <param name = "description"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
		// With no subscriber, no event args are built and no marshalling happens.
		if (OnConnectionStatus == null)
			return;
		SnntpConnectionStatusEventArgs e = new SnntpConnectionStatusEventArgs();
		// Each event args object gets the engine's current charset at the moment of firing. Text
		// properties on it presumably rely on this.
		e.Charset = obj.GetCharset();
				
		e._ConnectionEvent = connectionEvent;
		e._StatusCode = statusCode;
		e._Description = description;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				// The engine thread blocks here until the UI thread has run the handler. Values
				// the handler writes to e are therefore in place once this block exits.
				lock(syncObj) {
					// BeginInvoke is polled rather than calling the synchronous Invoke. The thread
					// waits on syncObj in 10 ms steps until the handler completes.
					IAsyncResult res = invoker.BeginInvoke(OnConnectionStatus, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					// EndInvoke rethrows any exception from the handler, so the catch below
					// handles marshalled and direct calls alike.
					invoker.EndInvoke(res);
				}
			} else OnConnectionStatus(this, e);
		}   
		catch(System.Exception ex) {
		    // Any exception from user code is wrapped with code -1 and the "External application
		    // error: " prefix. For example, a handler throwing "bad" produces the description
		    // "External application error: bad".
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			// OnError is invoked directly on the current thread, not through the invoker. An
			// exception thrown by the OnError handler itself escapes this method.
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			// The failure is also handed to the engine, which decides what happens to the
			// operation that fired the event.
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "direction"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireEndTransfer(int direction) {
		// The Direction values are 0 for posting and 1 for receiving, per the event's
		// documentation. They are passed through unchanged.
		if (OnEndTransfer == null)
			return;
		SnntpEndTransferEventArgs e = new SnntpEndTransferEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Direction = direction;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnEndTransfer, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnEndTransfer(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "errorCode"></param>
	/// <param name = "description"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		// Without an OnError subscriber, errors reported by the engine are not surfaced through an
		// event.
		if (OnError == null)
			return;
		SnntpErrorEventArgs e = new SnntpErrorEventArgs();
		e.Charset = obj.GetCharset();
				
		e._ErrorCode = errorCode;
		e._Description = description;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnError, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnError(this, e);
		}   
		catch(System.Exception ex) {
		    // Unlike the other Fire* methods, this one does not re-raise OnError when the handler
		    // throws. An OnError handler that fails goes only to ReportException, so it cannot
		    // trigger itself again.
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			obj.ReportException(ex2);
		}
		
	}
	

	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "group"></param>
	/// <param name = "firstArticle"></param>
	/// <param name = "lastArticle"></param>
	/// <param name = "canPost"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireGroupList(string group, int firstArticle, int lastArticle, bool canPost) {
		// firstArticle and lastArticle are copied as given. No check that first <= last happens
		// here.
		if (OnGroupList == null)
			return;
		SnntpGroupListEventArgs e = new SnntpGroupListEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Group = group;
		e._FirstArticle = firstArticle;
		e._LastArticle = lastArticle;
		e._CanPost = canPost;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnGroupList, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnGroupList(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "articleNumber"></param>
	/// <param name = "subject"></param>
	/// <param name = "from"></param>
	/// <param name = "articleDate"></param>
	/// <param name = "messageId"></param>
	/// <param name = "references"></param>
	/// <param name = "articleSize"></param>
	/// <param name = "articleLines"></param>
	/// <param name = "otherHeaders"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireGroupOverview(int articleNumber, string subject, string from, string articleDate, string messageId, string references, int articleSize, int articleLines, string otherHeaders) {
		// All nine overview fields are copied as received from the engine. Empty strings and zero
		// sizes or line counts are passed through unchanged.
		if (OnGroupOverview == null)
			return;
		SnntpGroupOverviewEventArgs e = new SnntpGroupOverviewEventArgs();
		e.Charset = obj.GetCharset();
				
		e._ArticleNumber = articleNumber;
		e._Subject = subject;
		e._From = from;
		e._ArticleDate = articleDate;
		e._MessageId = messageId;
		e._References = references;
		e._ArticleSize = articleSize;
		e._ArticleLines = articleLines;
		e._OtherHeaders = otherHeaders;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnGroupOverview, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnGroupOverview(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "articleNumber"></param>
	/// <param name = "header"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireGroupSearch(int articleNumber, string header) {
		// Fired once per matching line from GroupSearch. header holds the matched header text.
		if (OnGroupSearch == null)
			return;
		SnntpGroupSearchEventArgs e = new SnntpGroupSearchEventArgs();
		e.Charset = obj.GetCharset();
				
		e._ArticleNumber = articleNumber;
		e._Header = header;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnGroupSearch, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnGroupSearch(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "field"></param>
	/// <param name = "value"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireHeader(string field, string value) {
		if (OnHeader == null)
			return;
		SnntpHeaderEventArgs e = new SnntpHeaderEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Field = field;
		e._Value = value;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnHeader, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnHeader(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "direction"></param>
	/// <param name = "message"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FirePITrail(int direction, string message) {
		// Direction tells a sent command from a received reply. The message text is passed as
		// given.
		if (OnPITrail == null)
			return;
		SnntpPITrailEventArgs e = new SnntpPITrailEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Direction = direction;
		e._Message = message;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnPITrail, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnPITrail(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "certEncoded"></param>
	/// <param name = "certSubject"></param>
	/// <param name = "certIssuer"></param>
	/// <param name = "status"></param>
	/// <param name = "accept"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		// accept works as an in/out parameter and must have at least one element. With no
		// subscriber it returns before reading it, so accept[0] keeps the caller's value.
		if (OnSSLServerAuthentication == null)
			return;
		SnntpSSLServerAuthenticationEventArgs e = new SnntpSSLServerAuthenticationEventArgs();
		e.Charset = obj.GetCharset();
				
		e._CertEncodedB = certEncoded;
		e._CertSubject = certSubject;
		e._CertIssuer = certIssuer;
		e._Status = status;
		// The caller's current decision is seeded into the args, so a handler that leaves Accept
		// alone keeps that decision.
		e._Accept = accept[0];
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnSSLServerAuthentication, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnSSLServerAuthentication(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		// This is written back even when the handler threw, so the engine gets whatever Accept
		// held when the handler stopped. That is the seeded value if the handler never changed it.
		accept[0] = e._Accept;
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "message"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireSSLStatus(string message) {
		// Informational only. Nothing set on e is read back.
		if (OnSSLStatus == null)
			return;
		SnntpSSLStatusEventArgs e = new SnntpSSLStatusEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Message = message;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnSSLStatus, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnSSLStatus(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "direction"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireStartTransfer(int direction) {
		// Pairs with FireEndTransfer and uses the same Direction values.
		if (OnStartTransfer == null)
			return;
		SnntpStartTransferEventArgs e = new SnntpStartTransferEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Direction = direction;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnStartTransfer, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnStartTransfer(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	/// <summary>
	/// Ensures that applicable code is invoked through the invoker object.  This method need not be used by the user.
	/// </summary>
	/// <param name = "direction"></param>
	/// <param name = "bytesTransferred"></param>
	/// <param name = "percentDone"></param>
	/// <param name = "text"></param>
	/// <param name = "EOL"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
	public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) {
		// Fired once per transferred line, so a handler that is slow or marshalled to the UI
		// thread slows the whole transfer.
		if (OnTransfer == null)
			return;
		SnntpTransferEventArgs e = new SnntpTransferEventArgs();
		e.Charset = obj.GetCharset();
				
		e._Direction = direction;
		e._BytesTransferred = bytesTransferred;
		e._PercentDone = percentDone;
		// The line is stored as raw bytes. Decoding to text is left to the args object, using the
		// Charset set above.
		e._TextB = text;
		e._EOL = EOL;
		try {
			// only synchronize if invoker is not null
			if (invoker != null && invoker.InvokeRequired) {
				lock(syncObj) {
					IAsyncResult res = invoker.BeginInvoke(OnTransfer, new object[] {this, e});
					while(!res.IsCompleted) {
						ThreadWaiter.Wait(syncObj, 10);
					}
					invoker.EndInvoke(res);
				}
			} else OnTransfer(this, e);
		}   
		catch(System.Exception ex) {
		    EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
			if (OnError != null) {
				SnntpErrorEventArgs err = new SnntpErrorEventArgs();
				err._ErrorCode = ex2.GetCode();
				err._Description = ex2.GetDescription();
				OnError(this, err);
			}
			obj.ReportException(ex2);
		}
		
	}


	#endregion	

	#region Public Properties
	/// <summary>
	/// Collection of articles collected through GroupOverview or GroupSearch .
	/// </summary>
	/// <remarks>This collection is updated when using either the GroupOverview or
	///  GroupSearch method.
	///  Those methods will fire the OnGroupOverview and OnGroupSearch events,
	///  respectively.
	///  
	///  Except at this point, the behavior of both these methods is identical and
	///  both generically deal with articles.</remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Category("SNNTP"), Description("Collection of articles collected through GroupOverview or GroupSearch .")]
	public ArticleInfoList ArticleList {
		get {
		  try {
				// Each read returns a new wrapper over the engine's current overview data. Hold
				// the reference instead of re-reading it in a loop.
				return new ArticleInfoList(obj.GetOverviews(), true);
			} catch (EngineException ex) { 
				// Collection getters throw ValroNixException, not the ValroNixSnntpException used
				// by the other members.
				throw new ValroNixException(ex); 
			}
		}
	}

	/// <summary>
	/// The current selected certificate.
	/// </summary>
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("The current selected certificate.")]
	[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor)) ]
	public Certificate Certificate {
		get {
		  try {
                // Null passes through in both directions. An engine handle of null yields a null
                // Certificate, and setting null clears it.
                CertificateHandle innerobj = obj.GetCertificate();
				return innerobj != null ? new Certificate(innerobj) : null;
			} catch (EngineException ex) {
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
                obj.SetCertificate(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	/// <summary>
	/// Designer convention: the certificate is persisted only when one is set. Reading it can throw
	/// ValroNixSnntpException like the getter.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeCertificate() { return Certificate != null; }
	/// <summary>
	/// A set of properties related to firewall access.
	/// </summary>
	/// <remarks>
	/// If your application must go through a firewall, set the properties in Firewall before making any other method calls.
	/// 
	/// The Firewall properties are used to connect through firewalls such as TIS Firewall Toolkit, SOCKS v4 and v5, or tunneling (proxy) type firewalls. The Host and Port properties must be set to those of the firewall itself. The Password property should be set to the appropriate value if the firewall requires authentication.  If Type is set to fwNone (the default) then no firewall is used.
	/// </remarks>
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("A set of properties related to firewall access.")]
	public Firewall Firewall {
		get {
		  try {
                FirewallSettings innerobj = obj.GetFirewall();
				return innerobj != null ? new Firewall(innerobj) : null;
			} catch (EngineException ex) {
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
                obj.SetFirewall(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeFirewall() { return Firewall != null; }
	/// <summary>
	/// Collection of newsgroups listed by ListGroups or ListNewGroups .
	/// </summary>
	/// <remarks>
	///  The GroupList is a Newsgroup object. The Newsgroup will contain the newsgroup
	///  name, first article number, last article number, and flags indicating whether or
	///  not posting is allowed to the specified group. The GroupList is populated by the
	///  ListGroups and ListNewGroups methods.
	/// 
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Category("SNNTP"), Description("Collection of newsgroups listed by ListGroups or ListNewGroups .")]
	public GroupInfoList GroupList {
		get {
		  try {
				// Rebuilt from the engine on every read, like ArticleList. It reflects the last
				// ListGroups or ListNewGroups call.
				return new GroupInfoList(obj.GetGroups(), true);
			} catch (EngineException ex) { 
				throw new ValroNixException(ex); 
			}
		}
	}

	/// <summary>
	/// A collection of headers returned from the last article retrieval.
	/// </summary>
	/// <remarks>Use this property to parse headers of an article file.  This collection is automatically
	/// populated containing the field and value of each header included in an article fetched by the component.</remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
	[Category("SNNTP"), Description("A collection of headers returned from the last article retrieval.")]
	public HeaderList ParsedHeaders {
		get {
		  try {
				// This reflects the headers of the last fetched article only.
				return new HeaderList(obj.GetHeaders(), true);
			} catch (EngineException ex) { 
				throw new ValroNixException(ex); 
			}
		}
	}

	/// <summary>
	/// The collection of recipient certificates of the message.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("The collection of recipient certificates of the message.")]
	public CertificateList RecipientCerts {
		get {
		  try {
				// The second argument is false here and true for the other collection wrappers in
				// this class.
				return new CertificateList(obj.GetRecipientCerts(), false);
			} catch (EngineException ex) { 
				throw new ValroNixException(ex); 
			}
		}
	}

	/// <summary>
	/// Contains the certificate of the message signer.
	/// </summary>
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("Contains the certificate of the message signer.")]
	[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor)) ]
	public Certificate SignerCert {
		get {
		  try {
                CertificateHandle innerobj = obj.GetSignerCert();
				return innerobj != null ? new Certificate(innerobj) : null;
			} catch (EngineException ex) {
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
                obj.SetSignerCert(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSignerCert() { return SignerCert != null; }
	/// <summary>
	/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
	/// </summary>
	/// <remarks>
	/// If SSLAcceptServerCert is supplied by the application, SSL authentication is
	/// unconditional.  In other words, the behavior of the OnSSLServerAuthentication event is
	/// overridden and the component will unconditionally accept the server certificate
	/// that was supplied.  If no certificate is supplied, this property has no effect.
	/// </remarks>
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
	[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor)) ]
	public Certificate SSLAcceptServerCert {
		get {
		  try {
                CertificateHandle innerobj = obj.GetSslAcceptServerCert();
				return innerobj != null ? new Certificate(innerobj) : null;
			} catch (EngineException ex) {
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
                obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	/// <summary>
	/// The accept-certificate is persisted by the designer only when set. A null value leaves
	/// OnSSLServerAuthentication in control.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLAcceptServerCert() { return SSLAcceptServerCert != null; }
	/// <summary>
	/// The certificate to be used during SSL negotiation.
	/// </summary>
	/// <remarks>
	/// SSLCert is used to specify to the component the client certificate to be used during the
	/// SSL negotiation process. It is only required if the server has indicated that a certificate
	/// 	is required.
	/// </remarks>
	[Browsable(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("The certificate to be used during SSL negotiation.")]
	[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor)) ]
	public Certificate SSLCert {
		get {
		  try {
                CertificateHandle innerobj = obj.GetSslCert();
				return innerobj != null ? new Certificate(innerobj) : null;
			} catch (EngineException ex) {
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
                obj.SetSslCert(value != null ? value.Unwrap() : null);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLCert() { return SSLCert != null; }
	/// <summary>
	/// The server certificate for the last established connection.
	/// </summary>
	/// <remarks>
	/// This property may be queried by the Snntp in the OnSSLServerAuthentication event in order to make
	/// a decision on whether to accept or reject the server certificate offered.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Category("SNNTP"), Description("The server certificate for the last established connection.")]
	public Certificate SSLServerCert {
		get {
		  try {
                CertificateHandle innerobj = obj.GetSslServerCert();
				return innerobj != null ? new Certificate(innerobj) : null;
			} catch (EngineException ex) {
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	/// <summary>
	/// Never persisted. The server certificate exists only after a connection has been made.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	private bool ShouldSerializeSSLServerCert() { return false; }

	/// <summary>
	/// The estimated number of articles in CurrentGroup .
	/// </summary>
	/// <remarks>
	/// This is a read-only property. This is an estimate of the number of articles
	/// for calculated using the following method: LastArticle - FirstArticle + 1.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue(0)]
	[ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The estimated number of articles in CurrentGroup .")]
	public int ArticleCount {
		get {
		  try {
				// Per the formula in the remarks, FirstArticle 1049 and LastArticle 2243 give 2243
				// - 1049 + 1 = 1195. The count is an estimate because articles in the range may be
				// missing.
				return obj.GetArticleCount();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The date of the current article.
	/// </summary>
	/// <remarks>
	/// This property is set to the article date of the current article and is
	/// only valid after issuing a <i>fetchArticle</i> method.
	/// This property may not be set externally.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The date of the current article.")]
	[DefaultValue("")]
	public string ArticleDate {
		get {
		  try {
				// Valid only after an article fetch. Before that it holds whatever the engine last
				// stored.
				return obj.GetDate();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The email address of the author (for posting articles).
	/// </summary>
	/// <remarks>
	/// This should be of the form: <i>John Doe &lt;user@somehost.domain&gt;</i>.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The email address of the author (for posting articles).")]
	[DefaultValue("")]
	public string ArticleFrom {
		get {
		  try {
				return obj.GetFrom();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// Posting header. It is sent on PostArticle and is not cleared after a successful
				// post.
				obj.SetFrom(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The full headers of the article as retrieved from the server.
	/// </summary>
	/// <remarks>
	/// The ArticleHeaders property contains the full headers of the article as received from the server.
	/// Individual headers of the article are also available via the ParsedHeaders collection, which is populated
	/// each time an article or headers are retrieved.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The full headers of the article as retrieved from the server.")]
	[DefaultValue("")]
	public string ArticleHeaders {
		get {
		  try {
				return obj.GetArticleHeaders();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The message identifier of the current article.
	/// </summary>
	/// <remarks>
	/// This is a read-only property.
	/// Use this property to retrieve the message id of the current article.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The message identifier of the current article.")]
	[DefaultValue("")]
	public string ArticleId {
		get {
		  try {
				return obj.GetMessageId();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Articles to which the posted article follows up.
	/// </summary>
	/// <remarks>
	/// Use this property to specify specific articles to which this one replies (message-ids, one or more per line).
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("Articles to which the posted article follows up.")]
	[DefaultValue("")]
	public string ArticleReferences {
		get {
		  try {
				return obj.GetReferences();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetReferences(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The address to reply to (for posting articles).
	/// </summary>
	/// <remarks>
	/// This should be an email address pointing to the poster's mailing address.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The address to reply to (for posting articles).")]
	[DefaultValue("")]
	public string ArticleReplyTo {
		get {
		  try {
				return obj.GetReplyTo();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetReplyTo(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The article subject (for posted articles).
	/// </summary>
	/// <remarks>
	/// This should be set to an appropriate subject for articles being posted.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The article subject (for posted articles).")]
	[DefaultValue("")]
	public string ArticleSubject {
		get {
		  try {
				return obj.GetSubject();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetSubject(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The full text of the article (without the headers).
	/// </summary>
	/// <remarks>
	/// The ArticleText property may contain the full text of the article (as seen by a news
	/// reader program).  The contents of this are obtained via Snntp.FetchArticle or Snntp.FetchArticleBody.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The full text of the article (without the headers).")]
	[DefaultValue("")]
	public string ArticleText {
		get {
		  try {
				return obj.GetBodyText();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetBodyText(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A file name which the contents of will be appended to the ArticleText when posting articles.
	/// </summary>
	/// <remarks>
	/// This can be used to append the contents of a file to an article being posted.
	/// This can be a relative path.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("A file name which the contents of will be appended to the ArticleText when posting articles.")]
	[DefaultValue("")]
	public string AttachedFile {
		get {
		  try {
				return obj.GetAttachedFile();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetAttachedFile(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The date (format YYMMDD HHMMSS) to check for creation of new groups. If the group was created after the date specified, it is considered new.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The date (format YYMMDD HHMMSS) to check for creation of new groups. If the group was created after the date specified, it is considered new.")]
	[DefaultValue("000101 000000")]
	public string CheckDate {
		get {
		  try {
				// Format is YYMMDD HHMMSS. The default "000101 000000" fits that pattern, so
				// ListNewGroups with the default compares against that date.
				return obj.GetNewGroupsDate();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetNewGroupsDate(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Used to send additional commands directly to the server.
	/// </summary>
	/// <remarks>
	/// Use this property to send extra commands to the server. 
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("Used to send additional commands directly to the server.")]
	[DefaultValue("")]
	public string Command {
		get {
		  try {
				// Reading always yields an empty string. Only the setter reaches the engine.
				return "";
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// Assigning a value sends it to the server as a raw command, so reply handling and
				// any error surface from this setter.
				obj.SetRawCommand(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Shows whether the component is connected.
	/// </summary>
	/// <remarks>
	/// The Connected property is used to establish or drop the connection to the server.
	/// Calling Snntp.Connect, automatically does so.
	/// If not connected, alter this property to establish a connection to the server.
	/// Alternatively, call Snntp.Disconnect.
	/// 
	/// This property can be set at design-time.
	/// </remarks>
	[Browsable(false)]
	[DefaultValue(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("Shows whether the component is connected.")]
	public bool Connected {
		get {
		  try {
				// Setting true connects and setting false disconnects, just as Connect and
				// Disconnect do. Neither this property nor the other property setters run the
				// licence check that the public methods do.
				return obj.IsConnected();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetConnected(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The number or message identifier of the current article.
	/// </summary>
	/// <remarks>
	/// This property is set to the number or message identifier of the current article.
	/// Before issuing any methods to fetch article information, this must be set.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("")]
	[Category("SNNTP"), Description("The number or message identifier of the current article.")]
	public string CurrentArticle {
		get {
		  try {
				return obj.GetArticleId();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// Accepts either an article number or a message identifier. The engine decides
				// which one it is.
				obj.SetArticleId(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The name of the current group.
	/// </summary>
	/// <remarks>
	/// This property is set to the group name that the selected group.
	/// Before issuing any methods to fetch article information, this must be set.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("")]
	[Category("SNNTP"), Description("The name of the current group.")]
	public string CurrentGroup {
		get {
		  try {
				return obj.GetCurrentGroup();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetCurrentGroup(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Textual description of the encrypting algorithm.
	/// </summary>
	/// <remarks>
	/// This property contains textual description of the encrypting algorithm used when encrypting messages.
	/// Default value is "3DES". Currently supported algorithms are: "3DES", "RC2" and "AES"
	/// (a.k.a. Rijndael).
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("3DES")]
	[Category("SNNTP"), Description("Textual description of the encrypting algorithm.")]
	public string EncryptingAlgorithm {
		get {
		  try {
				return obj.GetEncryptingAlgorithm();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// The algorithm name is passed as text. An unsupported name is rejected, if at
				// all, by the engine, whose EngineException is rethrown as ValroNixSnntpException.
				obj.SetEncryptingAlgorithm(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The number of the first article in CurrentGroup .
	/// </summary>
	/// <remarks>
	/// This read-only property indicates the number of the first article found in
	/// the updated CurrentGroup.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DefaultValue(0)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The number of the first article in CurrentGroup .")]
	public int FirstArticle {
		get {
		  try {
				return obj.GetFirstArticle();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The current status of the component.
	/// </summary>
	/// <remarks>
	/// This is a read-only property. It indicates whether or not the
	/// component is available to perform an action. A value of false
	/// indicates that the component is busy performing an action.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DefaultValue(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The current status of the component.")]
	public bool Idle {
		get {
		  try {
				// False while an operation is in progress. Event handlers running during a call
				// will therefore usually see false.
				return obj.IsIdle();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Specifies whether to include the signer's certificate with the signed message.
	/// </summary>
	/// <remarks>
	/// When signing a message, the component can optionally include as part of the message
	/// (as a PKCS7 attachment) the certificate of the signer. This is useful in situations 
	/// where the recipient need s the sender's certificate to verify the signature.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue(true)]
	[Category("SNNTP"), Description("Specifies whether to include the signer's certificate with the signed message.")]
	public bool IncludeCertificate {
		get {
		  try {
				return obj.GetIncludeCertificate();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetIncludeCertificate(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Specifies whether to include the signer's certificate chain with the signed message.
	/// </summary>
	/// <remarks>
	/// When signing a message, the component can optionally include as part of the message
	/// (as a PKCS7 attachment) the certificate chain of the signer. This is useful in situations 
	/// where the recipient need s the sender's certificate chain to verify the signature and
	/// the recipient does not have access to the X509 certificate store that has the sender's 
	/// certificate chain.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue(false)]
	[Category("SNNTP"), Description("Specifies whether to include the signer's certificate chain with the signed message.")]
	public bool IncludeChain {
		get {
		  try {
				return obj.GetIncludeChain();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetIncludeChain(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The number of the last article in CurrentGroup .
	/// </summary>
	/// <remarks>
	/// This read-only property indicates the number of the last article in the
	/// selected group.
	/// </remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DefaultValue(0)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The number of the last article in CurrentGroup .")]
	public int LastArticle {
		get {
		  try {
				return obj.GetLastArticle();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The last reply from the server.
	/// </summary>
	/// <remarks>This is a read-only property. The reply represents the last full
	/// reply from the server. Some responses may have multiple lines.</remarks>
	[Browsable(true)]
	[ReadOnly(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The last reply from the server.")]
	public string LastReply {
		get {
		  try {
				return obj.GetLastReply();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
	/// </summary>
	/// <remarks>
	/// Use this property to specify the hostname or IP address of a local network interface.  This may be necessary in cases where there are multiple network interface cards, and a specific one needs to be used. If this is the case, set this property to the hostname or IP address of the network interface to be used. The default value is an empty string, in which case the component will use the operating system default value.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	public string LocalHost {
		get {
		  try {
				return obj.GetLocalHost();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetLocalHost(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The maximum number of message lines aside from headers to retrieve.
	/// </summary>
	/// <remarks>
	/// This property may be set to limit the amount of data transferred during
	/// an article retrieval.  If set to a number greater than 0, the component only
	/// reads up to the specified number of lines, excluding the article headers.  This
	/// is useful when there is a need for previewing text but not necessarily for
	/// reading the entire article.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The maximum number of message lines aside from headers to retrieve.")]
	[DefaultValue(0)]
	public int MaxLines {
		get {
		  try {
				// 0 means no limit. A positive value caps the body lines read, and headers are
				// never counted.
				return obj.GetBodyLineLimit();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetBodyLineLimit(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A comma separated list of newsgroups in which to post the article.
	/// </summary>
	/// <remarks>
	/// This should be set to the newsgroups being posted or replied to.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("A comma separated list of newsgroups in which to post the article.")]
	[DefaultValue("")]
	public string Newsgroups {
		get {
		  try {
				return obj.GetNewsgroups();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetNewsgroups(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The server port for NNTP (default 119).
	/// </summary>
	/// <remarks>
	/// This is a read-write property. The default value is 119.
	/// </remarks>
	[Browsable(false)]
	[DefaultValue(119)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The server port for NNTP (default 119).")]
	public int NewsPort {
		get {
		  try {
				return obj.GetNewsPort();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetNewsPort(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The name or address of a news server.
	/// </summary>
	/// <remarks>
	/// This is the name or address of the NewsServer the Snntp is configured to communicate with.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("")]
	[Category("SNNTP"), Description("The name or address of a news server.")]
	public string NewsServer {
		get {
		  try {
				return obj.GetNewsServer();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetNewsServer(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// The organization of the author (for posting articles).
	/// </summary>
	/// <remarks>
	/// Use this property to set the name of the organization posting the article file.
	/// </remarks>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("The organization of the author (for posting articles).")]
	[DefaultValue("")]
	public string Organization {
		get {
		  try {
				return obj.GetOrganization();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetOrganization(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// An RFC850 compliant string consisting of extra headers (for posting articles).
	/// </summary>
	/// <remarks>
	/// OtherHeaders should be set to an RFC850 compliant string containing additional headers for the local host.
	/// Each line (including the last one) must be terminated with a carriage return/line feed pair. 
	/// </remarks>
	[Browsable(false)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("An RFC850 compliant string consisting of extra headers (for posting articles).")]
	public string OtherHeaders {
		get {
		  try {
				return obj.GetExtraHeaders();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetExtraHeaders(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A range for the GroupOverview method (first-last).
	/// </summary>
	/// <remarks>
	/// OverviewRange is a range of articles to be accessed by the GroupOverview method.
	/// It is specified in the form "first-last", an example of which might be "1049-2243".
	/// 
	/// If this property is set to "-", all existing articles in the group will be accessed
	/// by the GroupOverview method.
	/// </remarks>
	[Browsable(false)]
	[DefaultValue("-")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("A range for the GroupOverview method (first-last).")]
	public string OverviewRange {
		get {
		  try {
				return obj.GetOverviewRange();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// "-" selects the whole group. "1049-2243" selects articles 1049 through 2243
				// inclusive.
				obj.SetOverviewRange(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A logon password for the NewsServer .
	/// </summary>
	/// <remarks>
	/// Use this property to specify a logon password for the NewsServer server,
	/// if required.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("")]
	[Category("SNNTP"), Description("A logon password for the NewsServer .")]
	public string Password {
		get {
		  try {
				return obj.GetPassword();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetPassword(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A header for the GroupSearch method.
	/// </summary>
	/// <remarks>
	/// This property contains the header that the search pattern will be applied to. It can be:
	/// 
	/// <table>
	/// Header Name      Command Sent by Snntp Class
	/// ------------------------------------------
	/// AUTHOR           XPAT AUTHOR
	/// SUBJECT          XPAT SUBJECT
	/// DATE             XPAT DATE
	/// Any other header XPAT <i>HEADERNAME</i>
	/// </table>
	/// 
	/// If this property is set to an empty string, the component will send an artificial XPAT command with NO-HEADER as the header name, and the NEWSGROUP header will be searched as a result.
	/// </remarks>
	[Browsable(false)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("A header for the GroupSearch method.")]
	public string SearchHeader {
		get {
		  try {
				return obj.GetXpatHeader();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// An empty header makes the engine search the NEWSGROUP header, as described
				// above. This is how GroupOverview can reuse the search path.
				obj.SetXpatHeader(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A search pattern for the GroupSearch method.
	/// </summary>
	/// <remarks>
	/// This property contains the expression used to search the contents of SearchHeader.
	/// </remarks>
	[Browsable(false)]
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("A search pattern for the GroupSearch method.")]
	public string SearchPattern {
		get {
		  try {
				return obj.GetXpatPattern();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetXpatPattern(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A range for the GroupSearch method (first-last).
	/// </summary>
	/// <remarks>
	/// SearchRange is a range of articles to be accessed by the GroupSearch method.
	/// It is specified in the form "first-last", an example of which might be "1049-2243".
	/// 
	/// If this property is set to "-", all existing articles in the group will be accessed
	/// by the GroupSearch method.
	/// </remarks>
	[Browsable(false)]
	[DefaultValue("-")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Category("SNNTP"), Description("A range for the GroupSearch method (first-last).")]
	public string SearchRange {
		get {
		  try {
				return obj.GetXpatRange();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				// The range format matches OverviewRange, with "-" meaning every article in the
				// group.
				obj.SetXpatRange(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Textual description of the signature hash algorithm.
	/// </summary>
	/// <remarks>
	/// This property contains textual description of the hash algorithm used when generating the signature.
	/// Default value is "SHA1". Currently supported algorithms are "MD5" and "SHA1".
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("SHA1")]
	[Category("SNNTP"), Description("Textual description of the signature hash algorithm.")]
	public string SigningAlgorithm {
		get {
		  try {
				return obj.GetSigningAlgorithm();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetSigningAlgorithm(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Determines how the component starts the SSL negotiation.
	/// </summary>
	/// <remarks>
	/// This property specifies the mode in which the component will start the SSL negotiation.
	/// When this is set to sslAutomatic, the component will examine the port to see if SSL 
	/// negotiation is required. The current implementation of automatic SSL handshake works 
	/// only in blocking (synchronous) mode. Using sslAutomatic in nonblocking (asynchronous) 
	/// mode will have the affect of never engaging SSL. When Connected ,the SSL negotiation
	/// is started automatically if sslAutomatic or sslImplicit is specified. If
	/// sslExplicit or sslStartTLS is specified, SSL negotiation is also started automatically
	/// by initiating a STARTTLS command at the appropriate time.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue(SnntpSSLStartModes.sslNone)]
	[Category("SNNTP"), Description("Determines how the component starts the SSL negotiation.")]
	public SnntpSSLStartModes SSLStartMode {
		get {
		  try {
				// The int from the engine is cast back without validation. A value outside the
				// enum comes back as an unnamed SnntpSSLStartModes value.
				return (SnntpSSLStartModes)obj.GetSslStartMode();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetSslStartMode((int)value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A timeout for the component.
	/// </summary>
	/// <remarks>
	/// This property indicates the timeout period for the component.
	/// If the timeout period elapses and the component has not completed its
	/// processing, it will fire the OnError event.
	/// A value of 0 indicates no timeout period (only the underlying system timeouts
	/// will apply).
	/// </remarks>
	[Browsable(true)]
	[DefaultValue(60)]
	[Category("SNNTP"), Description("A timeout for the component.")]
	public int Timeout {
		get {
		  try {
				// The getter and setter use different engine calls, GetTimeout and
				// SetConnectionTimeout. Both carry the value in seconds, with 0 meaning no timeout
				// per the remarks.
				return obj.GetTimeout();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetConnectionTimeout(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// A user identifier to login as in the NewsServer .
	/// </summary>
	/// <remarks>
	/// Use this property to specify a user identifier to be used if the NewsServer
	/// requires authentication credentials.
	/// </remarks>
	[Browsable(true)]
	[DefaultValue("")]
	[Category("SNNTP"), Description("A user identifier to login as in the NewsServer .")]
	public string User {
		get {
		  try {
				return obj.GetUserName();
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
		set { 
		  try {
				obj.SetUserName(value);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}
	#endregion	

	#region Public Methods

	/// <summary>
	/// Adds a recipient certificate.
	/// </summary>
	/// <param name = "certEncoded">Certificate encoded in binary form.</param>
	/// <remarks>
	/// This method will add a recipient certificate. This must be called for each
	/// recipient of an encrypted message add the recipient certificate. The message
	/// can be encrypted for multiple recipients, each one being able to decrypt the message.
	/// 
	/// </remarks>
	public void AddRecipientCert(byte[] certEncoded) {
		// Lazy licence check shared by every public method. If the constructor did not validate,
		// the first call validates with the current rtk. On success the flag is set and later
		// calls skip the check. On failure the exception propagates, the flag stays false and the
		// next call tries again.
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Each call adds one recipient. Encrypt and SignAndEncrypt use every certificate added
			// so far.
			obj.AddRecipientCert(certEncoded);
		} catch (EngineException ex) { 
			// Only EngineException is wrapped. Other exception types, such as an invalid cast,
			// reach the caller unchanged.
			throw new ValroNixSnntpException(ex); 
		}
	}

	
	/// <param name = "configurationString"></param>
	/// <summary>
	/// Sets or retrieves a configuration setting.
	/// </summary>
	/// <remarks>
	/// This method is a generic mechanism for setting internal class configuration
	/// settings that are not exposed as properties of the class.
	/// </remarks>
	public string Config(string configurationString) {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		// "NodeID" is handled locally and never reaches the engine. The match is exact and
		// case-sensitive, so "nodeid" goes to the engine.
		if (configurationString == "NodeID")
		{
			return ComponentInfo.GetNodeId();
		}
		else
		{
			try {
				// Any other string goes to the engine, which treats it as either a setting to
				// apply or a value to read.
				return obj.Config(configurationString);
			} catch (EngineException ex) { 
				throw new ValroNixSnntpException(ex); 
			}
		}
	}

	/// <summary>
	/// Connects to the server.
	/// </summary>
	/// <remarks>
	/// Call Snntp.Connect to connect to the server. 
	/// Once a connection is established, it is possible to call methods that operate on groups, like ListGroups.
	/// Issue Snntp.Disconnect to stop work with the server.
	/// </remarks>
	public void Connect() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Connects to NewsServer and NewsPort using the current SSLStartMode, Firewall and
			// credentials. Set these first.
			obj.Connect();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Decrypts the data in ArticleText.
	/// </summary>
	/// <remarks>
	/// This method will decrypt the data stored in ArticleText using the certificate set in SignerCert.
	/// 
	/// </remarks>
	public void Decrypt() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Works in place on ArticleText, using the certificate in SignerCert.
			obj.Decrypt();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Decrypts and verifies signature of the message in ArticleText.
	/// </summary>
	/// <remarks>
	/// This method will decrypt the data stored in ArticleText and verify the 
	/// signature using the certificate set in SignerCert.
	/// 
	/// </remarks>
	public void DecryptAndVerifySignature() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			obj.DecryptAndVerifySignature();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Disconnects from the server
	/// </summary>
	/// <remarks>
	/// Issue Snntp.Disconnect after finishing work with the server.
	/// 
	/// Alternatively, set Snntp.Connected to <b>false</b> to disconnect from the server.
	/// </remarks>
	public void Disconnect() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Same effect as setting Connected to false.
			obj.Disconnect();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Checks networking events and processes them.
	/// </summary>
	/// <remarks>
	/// Usually, the component will not return from a method until
	/// after its processing has finished. If the processing is expected
	/// to take a long time and the application needs to be responsive
	/// during this time, call DoEvents.
	/// 
	/// DoEvents checks the underlying networking system for events.
	/// Any events pending will then be fired.
	/// </remarks>
	public void DoEvents() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Pending network events fire on the calling thread from inside this call.
			obj.DoEvents();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Encrypts the data stored in ArticleText.
	/// </summary>
	/// <remarks>
	/// This method will encrypt the data stored in ArticleText using the recipient certificates saved
	/// with previous calls to AddRecipientCert.
	/// 
	/// </remarks>
	public void Encrypt() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Needs at least one certificate from AddRecipientCert. The result replaces
			// ArticleText.
			obj.Encrypt();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Fetches an article from the NewsServer .
	/// </summary>
	/// <remarks>
	/// CurrentArticle should be set to a particular article number or message identifier
	/// before calling FetchArticle. FetchArticle will pull down the article's
	/// headers, and message. When completed, Snntp.OnEndTransfer will be fired and
	/// ArticleText will contain the message text, while ArticleHeaders and Snntp.ParsedHeaders will contain the message headers.
	/// 
	/// </remarks>
	public void FetchArticle() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Maps to the engine's GetArticle. CurrentArticle must be set first. On return
			// ArticleText, ArticleHeaders and ParsedHeaders hold the fetched article.
			obj.GetArticle();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Fetches an article body from the NewsServer .
	/// </summary>
	/// <remarks>
	/// CurrentArticle should be set to a particular article number or message identifier
	/// before calling FetchArticleBody. FetchArticleBody will pull down the article's
	/// text. When completed, Snntp.OnEndTransfer will be fired and ArticleText will contain the
	/// message text.
	/// 
	/// FetchArticleBody is useful for retrieving the body of the last fetched article. For example, use this method to
	/// download article headers prior to the contents of the article.
	/// </remarks>
	public void FetchArticleBody() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Fetches the body only. ArticleHeaders is not refreshed by this call.
			obj.GetBody();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Fetches an articles' headers from the NewsServer .
	/// </summary>
	/// <remarks>
	/// CurrentArticle should be set to a particular article number or message identifier
	/// before calling FetchArticleHeaders. FetchArticleHeaders will only pull down the article headers and
	/// ArticleHeaders will contain the headers. Upon completion of the retrieval, component will fire
	/// Snntp.OnHeader events. These events will contain the headers for the current
	/// article.
	/// </remarks>
	public void FetchArticleHeaders() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Fetches headers only and fires OnHeader for each non-multiline field.
			obj.GetHead();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Lists articles in the current group.
	/// </summary>
	/// <remarks>
	/// The GroupOverview command is identical to the GroupSearch command.
	/// Internally it sends a search with an empty <i>SearchHeader</i> which usually
	/// marks the message as a match. Not all servers support this.
	/// 
	/// The Snntp.OnGroupOverview events are fired for every line of group data. This event can be used to collect
	/// information on these lines as they are received, usually to store as database
	/// records.
	/// 
	/// After returning from this method, the ArticleList collection will be
	/// populated with that data.
	/// 
	/// </remarks>
	public void GroupOverview() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Uses OverviewRange and fills ArticleList. OnGroupOverview fires once per returned
			// article.
			obj.GetOverview();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Searches current group for match of header and search pattern.
	/// </summary>
	/// <remarks>
	/// The search is applied to SearchHeader using SearchPattern over the articles in SearchRange.
	/// 
	/// The Snntp.OnGroupSearch events are fired for every line of search data. This event can be used to collect
	/// information on these lines as they are received, usually to store as database
	/// records.
	/// 
	/// After returning from this method, the ArticleList collection will be
	/// populated with that data.
	/// 
	/// </remarks>
	public void GroupSearch() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Uses SearchHeader, SearchPattern and SearchRange. Results land in the same
			// ArticleList that GroupOverview fills.
			obj.GetXpatHeaders();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Stops sending events.
	/// </summary>
	/// <remarks>
	/// This method causes the component to stop sending events invoked by I/O on the network
	/// connection.  Calling Interrupt will not interfere with commands sent from the client, but the
	/// response to those commands will not be received until control is returned to the component.
	/// </remarks>
	public void Interrupt() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Stops event delivery from network I/O. Commands already sent still get their replies
			// once control returns to the component.
			obj.Interrupt();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Retrieves the newsgroup list from the server.
	/// </summary>
	/// <remarks>
	/// ListGroups instructs the component to retrieve all of the newsgroups that are available on the NewsServer .
	/// The Snntp.OnGroupList event will fire for
	/// every group retrieved and the GroupList collection will be updated for each group.
	/// 
	/// </remarks>
	public void ListGroups() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// GroupList grows as each group arrives, and OnGroupList fires for each one.
			obj.ListGroups();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Retrieves the newsgroups created after <i>CheckDate</i>.
	/// </summary>
	/// <remarks>
	/// ListNewGroups instructs the component to retrieve new newsgroups that are
	/// available on the NewsServer .
	/// 
	/// The Snntp.OnGroupList event will fire for
	/// every group retrieved and the GroupList property will be updated for each group.
	/// 
	/// </remarks>
	public void ListNewGroups() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// The date is taken from CheckDate at call time.
			obj.ListNewGroups();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Localize an UTC Date.
	/// </summary>
	/// <param name = "dateTime">Date in UTC.</param>
	/// <remarks>
	/// Will convert an UTC date/time to a local date/time of the client computer.
	/// </remarks>
	public string LocalizeDate(string dateTime) {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Input is a UTC date string and the result is client-local time. Parsing rules belong
			// to the engine.
			return obj.LocalizeDate(dateTime);
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Posts the article formed by the headers in the ArticleHeaders
	/// property and the contents of ArticleText.
	/// </summary>
	/// <remarks>
	/// Posting articles is very similar to posting e-mail.  Once the headers and article text are set,
	/// simply call Snntp.PostArticle to post the article.
	/// 
	/// Snntp.PostArticle formats the post according to RFC850, meaning that it will put '.' at the
	/// beginning of new lines to prevent erroneous termination of the post.  Data in the ArticleText is
	/// exactly the data that is posted, with the exception of the added '.'.  When posting a simple test
	/// article, attaching a file, or sending a message composed of a series of commands and/or replies,
	/// use ArticleText; see Snntp.AttachedFile for more information.
	/// 
	/// The following Snntp properties contain information about the news server and must be set:
	/// <b>NewsServer</b>, <b>NewsPort</b>, <b>User</b>, <b>Password</b>.
	/// Information about the person and article themselves must be set also: 
	/// <b>LocalHost</b>, <b>OtherHeaders</b>, <b>ArticleSubject</b>, <b>ArticleReplyTo</b>, <b>Newsgroups</b>, 
	/// <b>ArticleFrom</b>.   Optionally, <b>ArticleReferences</b>, and <b>Organization</b> can be set as well.
	/// </remarks>
	public void PostArticle() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Uses the posting headers set through the properties, plus ArticleText and any
			// AttachedFile appended to it.
			obj.Post();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Resets the headers of the message.
	/// </summary>
	/// <remarks>
	/// This method will reset all set headers by setting all properties controling the headers of the message
	/// to default values.
	/// 
	/// </remarks>
	public void ResetHeaders() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Resets the posting headers to their defaults. Connection settings and certificates
			// are not part of this call.
			obj.Reset();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Use the stream specified for article data.
	/// </summary>
	/// <param name = "articleStream">
	/// The stream to be used for article data.
	/// </param>
	public void SetArticleStream(Stream articleStream) {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// The argument must be a MessageStreamAdapter or null. Any other Stream type throws
			// InvalidCastException, which is not wrapped in ValroNixSnntpException.
			obj.SetArticleStream((MessageStreamAdapter)articleStream);
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Signs the message.
	/// </summary>
	/// <remarks>
	/// This method will sign the data stored in ArticleText. The message signer certificate
	/// must be set prior calling this method via SignerCert.
	/// 
	/// </remarks>
	public void Sign() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// SignerCert must be set first. SigningAlgorithm and the IncludeCertificate and
			// IncludeChain flags shape the result.
			obj.Sign();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Signs and encrypts the message.
	/// </summary>
	/// <remarks>
	/// This method will sign and encrypt the data stored in ArticleText. Both message signer certificate
	/// and recipient certificates must be set prior calling this method.
	/// 
	/// </remarks>
	public void SignAndEncrypt() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Needs both SignerCert and at least one recipient certificate.
			obj.SignAndEncrypt();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	/// <summary>
	/// Verifies signature of the data in ArticleText.
	/// </summary>
	/// <remarks>
	/// This method will verify the signature of the message stored in ArticleText.
	/// 
	/// </remarks>
	public void VerifySignature() {
		if (!rtk_pass) {
			LicenseKeyStore.Validate(25, typeof(Snntp), this.rtk);
			rtk_pass = true;
		}
		try {
			// Checks the signature of the message currently in ArticleText.
			obj.VerifySignature();
		} catch (EngineException ex) { 
			throw new ValroNixSnntpException(ex); 
		}
	}

	#endregion
	}
		
}
