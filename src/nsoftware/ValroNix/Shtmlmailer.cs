using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Exceptions;

namespace nsoftware.ValroNix {
    /// <summary>
    ///   The Shtmlmailer component sends HTML messages with embedded images and a plain-text alternative over SMTP.
    /// </summary>
    [DefaultEvent("OnTransfer")]
    [LicenseProvider(typeof(ShtmlmailerExtraValues))]
    public class Shtmlmailer : System.ComponentModel.Component, ClientEventSink, ISecureEventSink, IComponentOptions {
        private HtmlMailerEngine obj;
        /// <summary>
        /// This object is handed to the engine at construction. The Fire methods hold it while
        /// waiting for a marshalled handler.
        /// </summary>
        private object syncObj;
        private static readonly Object licenseManagerLock = new Object();
        private String rtk;
        /// <summary>
        /// This flag latches true after the first license check that does not throw. Later calls
        /// then skip LicenseKeyStore.Validate.
        /// </summary>
        private bool rtk_pass = false;
        private System.ComponentModel.License lob;
        /// <summary>
        /// When this is null, handlers run on whatever thread raised the event.
        /// </summary>
        private Control invoker = null;

        private static object GetHttpContextBase() {
            return null;
        }

        /// <summary>
        /// Any exception during the lookup is treated as there being no context.
        /// </summary>
        private static Object GetHttpContext() {
            try {
                return GetHttpContextBase();
            } catch {return null;}
        }

        public Shtmlmailer() : this(null, null) { }

        public Shtmlmailer(string rtk) : this(null, rtk) { }

        public Shtmlmailer(IContainer container) : this(container, null) { }

        /// <summary>
        /// The container is joined before any engine or license work. If a later step throws, the
        /// component has already been added to it.
        /// </summary>
        public Shtmlmailer(IContainer container, string rtk) {
            if (container != null)
                container.Add(this);
            try {
                syncObj = new Object();
                obj = new HtmlMailerEngine(this, syncObj);
                // Engine defaults are auth mechanism 0, HTML parsing on, SSL start mode 3 and a
                // timeout of 60. An EngineException while applying them is swallowed, and
                // construction continues with the license checks.
                obj.SetAuthMechanism(0);
                obj.SetHtmlMode(true);
                obj.SetSslStartMode(3);
                obj.SetConnectionTimeout(60);
            } catch (EngineException) {}
            // The license checks run in this order. Only the first two branches set rtk_pass. The
            // last two leave it false, so the first method call checks again through
            // LicenseKeyStore.Validate.
            if (ClientContext.HasRuntimeLicense()) {
                rtk_pass = true;
            } else if (rtk != null) {
                this.rtk = rtk;
                // rtk_pass is set only if this call returns without throwing. An exception here
                // ends construction.
                LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
                rtk_pass = true;
            } else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
                // Serialises the swap of the process-wide license context between threads that
                // create components at the same time.
                lock (typeof(LicenseManager)) {
                    LicenseContext tempContext = LicenseManager.CurrentContext;
                    try {
                        // The context is locked so that no other code can replace it while
                        // Validate runs.
                        LicenseManager.CurrentContext = new RuntimeLicenseContext();
                        LicenseManager.LockContext(licenseManagerLock);
                        // Any failure of this validation is discarded, and rtk_pass stays false.
                        LicenseManager.Validate(typeof(Shtmlmailer), this);
                    } catch (Exception) {
                    } finally {
                        // Unlock must come first: LicenseManager will not accept a new
                        // CurrentContext while the context is locked, so restoring the saved
                        // context before unlocking would fail.
                        LicenseManager.UnlockContext(licenseManagerLock);
                        LicenseManager.CurrentContext = tempContext;
                    }
                }
            } else {
                // LicenseManager.Validate throws a LicenseException when no license is granted, so
                // construction fails. The license it returns is kept only so Dispose can release
                // it.
                lob = LicenseManager.Validate(typeof(Shtmlmailer), this);
            }
        }

        protected override void Dispose(bool disposing) {
            try {
                // lob is cleared after it is disposed, so a second Dispose call skips it.
                if (lob != null) {
                    lob.Dispose();
                    lob = null;
                }
                if (obj != null) obj.Dispose();
            } finally {
                // Runs even if the engine's Dispose throws.
                base.Dispose(disposing);
            }
        }

        [DefaultValue("")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(false)]
        [Category("SHTMLMAILER")]
        [Description("Runtime license key (derived automatically from the development license).")]
        public string RuntimeLicense {
            set {
                // A null or empty value leaves the stored key unchanged. "-" is first stored and
                // then cleared, which is the only way to reset the key to null.
                if (value != null && value.Length > 0) rtk = value;
                if (value == "-") rtk = null;
            }
            get {
                // A non-empty key is returned as is. Otherwise a key is requested from
                // LicenseKeyStore and cached in rtk, so reading this property can change it.
                if (rtk != null && rtk.Length > 0) return rtk;
                try {
                    int rv = 0;
                    rtk = LicenseKeyStore.b(42, typeof(Shtmlmailer), ref rv);
                } catch (Exception) {}
                return (rtk == null) ? "" : rtk;
            }
        }

        [ParenthesizePropertyName(true), DefaultValue("IP*Works! S/MIME V9 - www.componentvendor.example"), Description("Information about the component."), Editor(typeof(AboutShtmlmailerTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string About {
            get { return "IP*Works! S/MIME V9 [Build 5962]"; }
            set { }
        }

        public delegate void OnConnectionStatusHandler(object sender, ShtmlmailerConnectionStatusEventArgs e);
        public event OnConnectionStatusHandler OnConnectionStatus;

        public delegate void OnEndTransferHandler(object sender, ShtmlmailerEndTransferEventArgs e);
        public event OnEndTransferHandler OnEndTransfer;

        public delegate void OnErrorHandler(object sender, ShtmlmailerErrorEventArgs e);
        public event OnErrorHandler OnError;

        public delegate void OnPITrailHandler(object sender, ShtmlmailerPITrailEventArgs e);
        public event OnPITrailHandler OnPITrail;

        public delegate void OnSSLServerAuthenticationHandler(object sender, ShtmlmailerSSLServerAuthenticationEventArgs e);
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;

        public delegate void OnSSLStatusHandler(object sender, ShtmlmailerSSLStatusEventArgs e);
        public event OnSSLStatusHandler OnSSLStatus;

        public delegate void OnStartTransferHandler(object sender, ShtmlmailerStartTransferEventArgs e);
        public event OnStartTransferHandler OnStartTransfer;

        public delegate void OnTransferHandler(object sender, ShtmlmailerTransferEventArgs e);
        public event OnTransferHandler OnTransfer;

	/// <summary>
	/// The engine calls this method. Every Fire method has the same shape: build the arguments,
	/// marshal if needed, and route handler exceptions to OnError and the engine.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
        if (OnConnectionStatus != null) {
            // Event arguments are built only when the event has a subscriber.
            ShtmlmailerConnectionStatusEventArgs e = new ShtmlmailerConnectionStatusEventArgs();
            e.Charset = obj.GetCharset();
            e._ConnectionEvent = connectionEvent;
            e._StatusCode = statusCode;
            e._Description = description;
            try {
                // A handler is marshalled only when a control is set and the caller is off that
                // control's thread. The calling thread keeps syncObj and waits in 10 ms steps
                // until the control's thread has run the handler. EndInvoke then rethrows any
                // exception the handler threw, which lands in the catch below.
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnConnectionStatus, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnConnectionStatus(this, e);
            } catch (Exception ex) {
                // A handler exception becomes an EngineException with code -1. OnError is called
                // directly on this thread rather than being marshalled, and the engine then
                // receives the exception through ReportException.
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
        if (OnEndTransfer != null) {
            ShtmlmailerEndTransferEventArgs e = new ShtmlmailerEndTransferEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnEndTransfer, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnEndTransfer(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
        if (OnError != null) {
            ShtmlmailerErrorEventArgs e = new ShtmlmailerErrorEventArgs();
            e.Charset = obj.GetCharset();
            e._ErrorCode = errorCode;
            e._Description = description;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnError, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnError(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePITrail(int direction, string message) {
        if (OnPITrail != null) {
            ShtmlmailerPITrailEventArgs e = new ShtmlmailerPITrailEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
            e._Message = message;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnPITrail, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnPITrail(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
        if (OnSSLServerAuthentication != null) {
            ShtmlmailerSSLServerAuthenticationEventArgs e = new ShtmlmailerSSLServerAuthenticationEventArgs();
            e.Charset = obj.GetCharset();
            e._CertEncodedB = certEncoded;
            e._CertSubject = certSubject;
            e._CertIssuer = certIssuer;
            e._Status = status;
            e._Accept = accept[0];
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnSSLServerAuthentication, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnSSLServerAuthentication(this, e);
                // accept[0] is written back only after the handler has finished. If the handler
                // throws, accept[0] keeps the value it came in with.
                accept[0] = e.Accept;
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
        if (OnSSLStatus != null) {
            ShtmlmailerSSLStatusEventArgs e = new ShtmlmailerSSLStatusEventArgs();
            e.Charset = obj.GetCharset();
            e._Message = message;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnSSLStatus, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnSSLStatus(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
        if (OnStartTransfer != null) {
            ShtmlmailerStartTransferEventArgs e = new ShtmlmailerStartTransferEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnStartTransfer, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnStartTransfer(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone) {
        if (OnTransfer != null) {
            ShtmlmailerTransferEventArgs e = new ShtmlmailerTransferEventArgs();
            e.Charset = obj.GetCharset();
            e._Direction = direction;
            e._BytesTransferred = bytesTransferred;
            e._PercentDone = percentDone;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnTransfer, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnTransfer(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    ShtmlmailerErrorEventArgs e2 = new ShtmlmailerErrorEventArgs();
                    e2._ErrorCode = ex2.GetCode();
                    e2._Description = ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException(ex2);
            }
        }
    }

        [Browsable(false)]
        public Control InvokeThrough {
            get { return invoker; }
            // Each Fire call reads this field again, so a change takes effect with the next event.
            set { invoker = value; }
        }

        [Browsable(false)]
        public object SyncRoot {
            // The Fire methods lock the syncObj field handed over at construction, not the object
            // set here.
            get { return obj.GetSyncRoot(); }
            set { obj.SetSyncRoot(value); }
        }

    /// <summary>
    /// Each property turns an EngineException into a ValroNixShtmlmailerException. Other exceptions
    /// pass through unchanged.
    /// </summary>
    [Category("SHTMLMAILER")]
    [Description("")]
    public ShtmlmailerAuthMechanisms AuthMechanism {
        // There is no range check here: any int from the engine is cast to the enum as it is.
        get {
            try {
                // The constructor sets mechanism 0.
                return (ShtmlmailerAuthMechanisms)obj.GetAuthMechanism();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetAuthMechanism((int)value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string BCc {
        get {
            try {
                return obj.GetBccAddress();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetBccAddress(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string Cc {
        get {
            try {
                return obj.GetCcAddress();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetCcAddress(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public bool Connected {
        get {
            try {
                return obj.IsConnected();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetConnected(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public Firewall Firewall {
        get {
            try {
                // The engine is queried twice, and each read wraps the result in a new Firewall.
                // Two reads therefore never return the same wrapper object.
                return (obj.GetFirewall() == null) ? null : new Firewall(obj.GetFirewall());
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetFirewall((value == null) ? null : value.Unwrap());
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string From {
        get {
            try {
                return obj.GetFromAddress();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetFromAddress(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string HTMLFile {
        get {
            try {
                return obj.GetTemplateFilePath();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetTemplateFilePath(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    /// <summary>
    /// Read-only; there is no setter.
    /// </summary>
    [Category("SHTMLMAILER")]
    [Description("")]
    public bool Idle {
        get {
            try {
                return obj.IsIdle();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string LastReply {
        get {
            try {
                return obj.GetLastReply();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string LocalHost {
        get {
            try {
                return obj.GetLocalHost();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetLocalHost(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public int MailPort {
        get {
            try {
                return obj.GetMailPort();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetMailPort(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string MailServer {
        get {
            try {
                return obj.GetMailServer();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetMailServer(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string MessageHTML {
        // The getter and setter call different engine members, GetHtmlText and SetHtmlSource.
        get {
            try {
                return obj.GetHtmlText();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetHtmlSource(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string MessageText {
        get {
            try {
                return obj.GetPlainText();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetPlainText(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string OtherHeaders {
        get {
            try {
                // The getter and setter call different engine members, GetOtherHeadersRaw and
                // SetOtherHeaders.
                return obj.GetOtherHeadersRaw();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetOtherHeaders(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public bool ParseHTML {
        get {
            try {
                // The constructor turns this on.
                return obj.IsHtmlMode();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetHtmlMode(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string Password {
        get {
            try {
                return obj.GetPassword();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetPassword(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string ReplyTo {
        get {
            try {
                return obj.GetReplyTo();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetReplyTo(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public Certificate SSLAcceptServerCert {
        get {
            try {
                // Each read creates a new Certificate wrapper. Null from the engine is returned as
                // null.
                return (obj.GetSslAcceptServerCert() == null) ? null : new Certificate(obj.GetSslAcceptServerCert());
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetSslAcceptServerCert((value == null) ? null : value.Unwrap());
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public Certificate SSLCert {
        get {
            try {
                // Each read creates a new Certificate wrapper. Null from the engine is returned as
                // null.
                return (obj.GetSslCert() == null) ? null : new Certificate(obj.GetSslCert());
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetSslCert((value == null) ? null : value.Unwrap());
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public ShtmlmailerSSLStartModes SSLStartMode {
        get {
            try {
                // The constructor sets mode 3. The cast from int is not range-checked.
                return (ShtmlmailerSSLStartModes)obj.GetSslStartMode();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetSslStartMode((int)value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string SendTo {
        get {
            try {
                return obj.GetToAddress();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetToAddress(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string Subject {
        get {
            try {
                return obj.GetSubject();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetSubject(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public int Timeout {
        get {
            try {
                return obj.GetTimeout();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                // The constructor sets 60 through this same engine call. The getter reads
                // GetTimeout instead.
                obj.SetConnectionTimeout(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    [Category("SHTMLMAILER")]
    [Description("")]
    public string User {
        get {
            try {
                return obj.GetUserName();
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
        set {
            try {
                obj.SetUserName(value);
            } catch (EngineException e) {
                throw new ValroNixShtmlmailerException(e);
            }
        }
    }

    /// <summary>
    ///   Adds a file to attach to the message.
    /// </summary>
    public void AddAttachment(string fileName) {
        // A license check runs on first use. If Validate throws, rtk_pass stays false and the next
        // call tries again. Every public method below starts with the same check.
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.AddAttachment(fileName);
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Sets or retrieves a configuration setting.
    /// </summary>
    public string Config(string configurationString) {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        // "NodeID" is matched exactly, including case, and answered without the engine. Every
        // other string is passed to the engine.
        if (configurationString == "NodeID") return ComponentInfo.GetNodeId();
        try {
            return obj.Config(configurationString);
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Connects to the mail server and authenticates.
    /// </summary>
    public void Connect() {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.Connect();
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Disconnects from the mail server.
    /// </summary>
    public void Disconnect() {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.Disconnect();
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Processes events from the internal message queue.
    /// </summary>
    public void DoEvents() {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.DoEvents();
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Interrupts the current action.
    /// </summary>
    public void Interrupt() {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.Interrupt();
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Sends the messages queued in a directory.
    /// </summary>
    public void ProcessQueue(string queueDir) {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            // Forwards to the engine's SendQueuedFiles with the directory unchanged.
            obj.SendQueuedFiles(queueDir);
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Queues the message into a directory.
    /// </summary>
    public string Queue(string queueDir) {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            // Returns the engine's result unchanged.
            return obj.EnqueueMessage(queueDir);
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Resets the message headers.
    /// </summary>
    public void ResetHeaders() {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.Reset();
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    /// <summary>
    ///   Sends the message.
    /// </summary>
    public void Send() {
        if (!rtk_pass) {
            LicenseKeyStore.Validate(42, typeof(Shtmlmailer), rtk);
            rtk_pass = true;
        }
        try {
            obj.Send();
        } catch (EngineException e) {
            throw new ValroNixShtmlmailerException(e);
        }
    }

    }
}
