/*
 * Wraps a ProtocolEngine in a designer-friendly component that sends SMTP mail and can sign and
 * encrypt it. Nearly every property reads or writes one engine setting and turns an
 * EngineException into a ValroNixSsmtpException; the two collection properties use
 * ValroNixException instead. The constructor first gives the engine starting values and then picks
 * one licensing path. Each method in the Methods region runs a one-time runtime key check, guarded
 * by rtk_pass, before it delegates to the engine. Events are raised through the Fire methods,
 * which can marshal handlers onto a Control's thread through InvokeThrough while holding syncObj.
 * Handler exceptions are routed to OnError and to the engine's ReportException.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Exceptions;

namespace nsoftware.ValroNix {
    /// <summary>
    /// The Ssmtp component is used to send MIME messages to an SMTP server.
    /// </summary>
    /// <remarks>
    /// <para>The mail message is constructed using Message Properties such as
    /// MessageText. The message recipient's addresses are specified in
    /// SendTo.</para>
    /// </remarks>
    [DefaultEvent("OnTransfer")]
    [LicenseProvider(typeof(SsmtpExtraValues))]
	public class Ssmtp : System.ComponentModel.Component, IConnectionEventSink, ISecureEventSink, IMailConfigurable, IComponentOptions {
        /// <summary>
        /// Engine that holds every message, server and security setting; all property accessors and
        /// methods forward to it. It stays null if ProtocolEngine's own constructor throws an
        /// EngineException, because the constructor below swallows that exception.
        /// </summary>
        private ProtocolEngine obj;
        /// <summary>
        /// Lock object passed to the engine at construction. The Fire methods also lock it while
        /// they wait for a marshaled handler to finish.
        /// </summary>
        private object syncObj;
        /// <summary>
        /// Static key passed to LicenseManager.LockContext and UnlockContext, so no other code can
        /// replace LicenseManager.CurrentContext while the temporary context is locked with this
        /// object.
        /// </summary>
        private static readonly Object licenseManagerLock = new Object();
        /// <summary>
        /// Runtime key supplied to the constructor or through RuntimeLicense; the per-method
        /// license gate hands this value to LicenseKeyStore.Validate.
        /// </summary>
        private String rtk;
        /// <summary>
        /// Returns null as written. GetHttpContext treats a thrown exception from it the same way.
        /// </summary>
        private static object GetHttpContextBase() {
            return null;
        }
        /// <summary>
        /// Yields null both when GetHttpContextBase returns null and when it throws, so the
        /// constructor's licensing test never sees an exception from this probe.
        /// </summary>
        private static Object GetHttpContext() {
            try {
                return GetHttpContextBase();
            } catch {return null;}
        }
        
        #region Construction

        /// <summary>
        /// Chains to the full constructor with no container and no key, so licensing falls to the
        /// ClientContext, web-context or LicenseManager paths.
        /// </summary>
        public Ssmtp() : this(null, null) { }

        /// <summary>
        /// A supplied key takes the explicit-key branch unless ClientContext already reports a
        /// runtime license, in which case the key is never stored.
        /// </summary>
        public Ssmtp(string rtk) : this(null, rtk) { }

        /// <summary>
        /// Designer-style constructor: the component is added to the given container before the
        /// engine is built.
        /// </summary>
        public Ssmtp(IContainer container) : this(container, null) { }

		/// <summary>
		/// License returned by LicenseManager.Validate in the last constructor branch; MyDispose
		/// disposes and clears it. It stays null when any other branch decided licensing.
		/// </summary>
		private System.ComponentModel.License lob;
        /// <summary>
        /// True once a license path has succeeded. While it is false, the first method called from
        /// the Methods region validates rtk and then sets it, so later calls skip the check.
        /// Properties and SetMessage never read it.
        /// </summary>
        private bool rtk_pass = false;

        /// <summary>
        /// Order matters: add to the container, build the engine with its starting values, then
        /// choose exactly one licensing path.
        /// </summary>
        public Ssmtp(IContainer container, string rtk) {
			if (container != null)
				container.Add(this);
			// An EngineException from the engine or any setter ends this block silently. Any
			// setters after the failing one are skipped, but construction and licensing still run.
			try {
                syncObj = new Object();
                // The engine receives this instance and syncObj, which is why syncObj is created
                // on the line before.
                obj = new ProtocolEngine(this, syncObj);
// The calls that follow give the engine known starting values. Every string and boolean value here
// equals the DefaultValue attribute on the matching property, so the designer does not serialize
// those values unless they are changed.
obj.SetAuthMechanism(0);  // AuthMechanism
obj.SetBccAddress("");  // BCc
obj.SetCcAddress("");  // Cc
obj.SetReturnReceiptTo("");  // DeliveryNotificationTo
obj.SetEncryptingAlgorithm("3DES");  // EncryptingAlgorithm
obj.SetFromAddress("");  // From
obj.SetImportance(0);  // Importance
obj.SetIncludeCertificate(true);  // IncludeCertificate
obj.SetIncludeChain(false);  // IncludeChain
obj.SetMailServer("");  // MailServer
obj.SetMessageText("");  // MessageText
obj.SetPriority(0);  // Priority
obj.SetDispositionNotificationTo("");  // ReadReceiptTo
obj.SetReplyTo("");  // ReplyTo
obj.SetReturnPath("");  // ReturnPath
obj.SetToAddress("");  // SendTo
obj.SetSensitivity(0);  // Sensitivity
obj.SetSigningAlgorithm("SHA1");  // SigningAlgorithm
// SSL start mode is written to the engine as the plain integer 3, not through the enum.
obj.SetSslStartMode(3);  // SSLStartMode
obj.SetSubject("");  // Subject
// Timeout is written with SetConnectionTimeout, the same call the Timeout setter uses, while the
// Timeout getter reads GetTimeout.
obj.SetConnectionTimeout(60);  // Timeout
			} catch (EngineException) {}
            // First choice: a runtime license already known to ClientContext. No key is checked,
            // and rtk stays null.
            if (ClientContext.HasRuntimeLicense()) {
                rtk_pass = true;
            } else if (rtk != null) {
                // The explicit key is stored before validation so the RuntimeLicense getter
                // returns it. rtk_pass becomes true only if Validate returns normally.
                this.rtk = rtk;
                LicenseKeyStore.Validate(23, typeof(Ssmtp), rtk);
                rtk_pass = true;
            } else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// Locking on the LicenseManager type serializes this context swap across every
				// instance entering this block.
				lock (typeof(LicenseManager)) {
					// The caller's context is saved so the finally block can restore it whatever
					// Validate does.
					LicenseContext tempContext = LicenseManager.CurrentContext;
					try {
						LicenseManager.CurrentContext = new RuntimeLicenseContext();
						// Locking the context keeps other code from replacing CurrentContext until
						// UnlockContext is called with the same object.
						LicenseManager.LockContext(licenseManagerLock);
						// Any exception, including a LicenseException, is discarded, and lob is
						// not set here. rtk_pass therefore stays false, and the first method call
						// performs the key check.
						LicenseManager.Validate(typeof(Ssmtp), this);
					} catch (Exception) {
					} finally {
						// Unlocking must come before the restore, because LicenseManager rejects
						// assigning CurrentContext while the context is locked.
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = tempContext;
					}
                }
            } else {
                // Fallback path: LicenseManager.Validate throws LicenseException when no valid
                // license exists, which aborts construction. The returned License is kept for
                // disposal, and rtk_pass stays false here too.
                lob = LicenseManager.Validate(typeof(Ssmtp), this);
            }
		}

        /// <summary>
        /// Disposes this object.
        /// </summary>
        private void MyDispose() {
            // Releases the license from the LicenseManager path and nulls it, so a second call
            // skips this step.
            if (lob != null)
            {
                lob.Dispose();
                lob = null;
            }
            // The engine is disposed only if construction managed to create it.
            if (obj != null) obj.Dispose();

        }
        
        /// <summary>
        /// Runs MyDispose regardless of the disposing flag. base.Dispose runs in finally, so the
        /// component is still removed from its site even if disposing the engine throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                MyDispose();
            } finally {
                base.Dispose(disposing);
            }
        }
        	/// <summary>
	/// Sets the runtime license for this component.
	/// </summary>
	[DefaultValue("")]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Browsable(false)]
	[Category("SSMTP")]
    [Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		// Null and empty strings are ignored and leave any existing key in place; any other value
		// replaces rtk. rtk_pass is not touched, so a new key is checked only if no method has
		// passed the gate yet.
		set {
            if (value != null && value.Length > 0) {
                rtk = value;
            }
            // The literal "-" is first stored by the test above and then cleared here. Assigning
            // "-" therefore resets the key to null and lets the getter derive one again.
            if (value == "-") {
                rtk = null;
            }
		}
		get {
            // A cached non-empty key wins. Otherwise LicenseKeyStore.b is called, and its result
            // is cached in rtk for later reads.
            if (rtk != null && rtk.Length > 0) return rtk;
            // Failures are swallowed so that reading this property in a designer never throws. rv
            // is passed by ref and its value is not used afterwards.
            try {
                int rv = 0;
                rtk = LicenseKeyStore.b(23, typeof(Ssmtp), ref rv);
            } catch (Exception) {}
            // A null result maps to an empty string, matching the DefaultValue attribute.
            return (rtk == null) ? "" : rtk;
		}
	}
#endregion

        /// <summary>
        /// This property contains information about the component.
        /// </summary>
        [ParenthesizePropertyName(true), DefaultValue("IP*Works! S/MIME V9 - www.componentvendor.example"), Description("Information about the component. Click to visit the product web page."), Editor(typeof(AboutSsmtpTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string About {
            // Fixed build string. The setter discards every value, so the property grid can show
            // the field without it changing.
            get { return "IP*Works! S/MIME V9 [Build 5962]"; }
            set { }
        }
        #region "Events"

        /// <summary>
        /// Each event below has its own delegate type that takes this component as sender plus a
        /// matching EventArgs type. Within this class, they are raised only from the Fire methods.
        /// </summary>
        [Description("Fired to indicate changes in connection state.")]
        public event OnConnectionStatusHandler OnConnectionStatus;
        public delegate void OnConnectionStatusHandler(object sender, SsmtpConnectionStatusEventArgs e);
        [Description("Fired when the message text completes transferring.")]
        public event OnEndTransferHandler OnEndTransfer;
        public delegate void OnEndTransferHandler(object sender, SsmtpEndTransferEventArgs e);
        [Description("Information about errors during data delivery.")]
        public event OnErrorHandler OnError;
        public delegate void OnErrorHandler(object sender, SsmtpErrorEventArgs e);
        [Description("Fired for every email address returned by the server when the Expand method is called.")]
        public event OnExpandHandler OnExpand;
        public delegate void OnExpandHandler(object sender, SsmtpExpandEventArgs e);
        [Description("Traces the commands sent to the mail server, and the respective replies.")]
        public event OnPITrailHandler OnPITrail;
        public delegate void OnPITrailHandler(object sender, SsmtpPITrailEventArgs e);
        [Description("Fired after the server presents its certificate to the client.")]
        public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
        public delegate void OnSSLServerAuthenticationHandler(object sender, SsmtpSSLServerAuthenticationEventArgs e);
        [Description("Shows the progress of the secure connection.")]
        public event OnSSLStatusHandler OnSSLStatus;
        public delegate void OnSSLStatusHandler(object sender, SsmtpSSLStatusEventArgs e);
        [Description("Fired when the message text starts transferring.")]
        public event OnStartTransferHandler OnStartTransfer;
        public delegate void OnStartTransferHandler(object sender, SsmtpStartTransferEventArgs e);
        [Description("Fired while the message text gets transferred to MailServer .")]
        public event OnTransferHandler OnTransfer;
        public delegate void OnTransferHandler(object sender, SsmtpTransferEventArgs e);
        #endregion

        #region "Methods"

	/// <summary>
	///  Allows an external agent to invoke the OnConnectionStatus event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description)   {
        // Without a subscriber nothing happens: no EventArgs is built and the engine charset is
        // not read.
        if (OnConnectionStatus != null) {
            SsmtpConnectionStatusEventArgs e = new SsmtpConnectionStatusEventArgs();
            // The engine's current charset is copied onto the EventArgs before the event fields
            // are filled.
            e.Charset = obj.GetCharset();
            e._ConnectionEvent = connectionEvent;
            e._StatusCode = statusCode;
            e._Description = description;
            try {
                // When InvokeThrough names a Control and the call comes from another thread, the
                // handler is queued with BeginInvoke. Otherwise it runs synchronously on the
                // calling thread.
                if (invoker != null && invoker.InvokeRequired) {
                    // syncObj is held for the whole marshaled call, so a Fire call from another
                    // thread waits until this handler has finished.
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnConnectionStatus, new object[] {this, e});
                        // Polls in 10 ms steps through ThreadWaiter.Wait on syncObj until the
                        // Control's thread has run the handler, which blocks the raising thread
                        // meanwhile.
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        // EndInvoke rethrows any exception the handler raised, so the catch below
                        // treats marshaled and direct failures alike.
                        invoker.EndInvoke(r);
                    }
                } else OnConnectionStatus(this, e);
            } catch (Exception ex) {
                // A handler failure becomes an EngineException with code -1 and the message
                // prefixed "External application error: ".
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                // OnError is raised directly on the current thread, not through InvokeThrough, and
                // its EventArgs gets no Charset.
                if (OnError != null) {
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                // The wrapped exception is handed to the engine through ReportException even when
                // no OnError handler is subscribed.
                obj.ReportException((Exception)ex2);
            }
        }
    }

    /// <summary>
    ///  Allows an external agent to invoke the OnEndTransfer event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction)   {
        // Uses the same raise, marshal and error-routing pattern as FireConnectionStatus, carrying
        // only the transfer direction.
        if (OnEndTransfer != null) {
            SsmtpEndTransferEventArgs e = new SsmtpEndTransferEventArgs();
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
                // A throwing handler is reported to OnError and then to the engine, exactly as in
                // FireConnectionStatus.
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
        }
    }

    /// <summary>
    ///  Allows an external agent to invoke the OnError event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description)   {
        // Raises OnError itself, through the same marshaling path as the other Fire methods.
        if (OnError != null) {
            SsmtpErrorEventArgs e = new SsmtpErrorEventArgs();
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
                // Here the wrapped exception goes straight to ReportException. Skipping OnError
                // keeps a throwing OnError handler from calling itself again.
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                obj.ReportException((Exception)ex2);
            }
        }
    }

	/// <summary>
	///  Allows an external agent to invoke the OnExpand event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireExpand(string address)   {
        // Builds a fresh EventArgs holding one address per call, so handlers receive addresses one
        // at a time.
        if (OnExpand != null) {
            SsmtpExpandEventArgs e = new SsmtpExpandEventArgs();
            e.Charset = obj.GetCharset();
            e._Address = address;
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnExpand, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnExpand(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
        }
    }

    	/// <summary>
	///  Allows an external agent to invoke the OnPITrail event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePITrail(int direction, string message)   {
        // Carries a direction and message text. Like every Fire method, it blocks its caller until
        // the handler returns, even when the handler is marshaled.
        if (OnPITrail != null) {
            SsmtpPITrailEventArgs e = new SsmtpPITrailEventArgs();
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
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
        }
    }

	/// <summary>
	///  Allows an external agent to invoke the OnSSLServerAuthentication event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)   {
        // The accept array works as an in/out flag: element 0 seeds e.Accept and afterwards
        // receives the handler's decision.
        if (OnSSLServerAuthentication != null) {
            SsmtpSSLServerAuthenticationEventArgs e = new SsmtpSSLServerAuthenticationEventArgs();
            e.Charset = obj.GetCharset();
            e._CertEncodedB = certEncoded;
            e._CertSubject = certSubject;
            e._CertIssuer = certIssuer;
            e._Status = status;
            // Reads accept[0], so accept must have at least one element before any handler runs.
            e._Accept = accept[0];
            try {
                if (invoker != null && invoker.InvokeRequired) {
                    lock(syncObj) {
                        IAsyncResult r = invoker.BeginInvoke(OnSSLServerAuthentication, new object[] {this, e});
                        while (!r.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
                        invoker.EndInvoke(r);
                    }
                } else OnSSLServerAuthentication(this, e);
            } catch (Exception ex) {
                EngineException ex2 = new EngineException(ex, -1, "External application error: " + ex.Message);
                if (OnError != null) {
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
            // This runs after the try/catch, so accept[0] takes whatever Accept held at that
            // point. For example, a handler that sets Accept to true and then throws still leaves
            // accept[0] true.
            accept[0] = e._Accept;
        }
    }

	/// <summary>
	///  Allows an external agent to invoke the OnSSLStatus event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message)   {
        // Forwards a single status message; with no subscriber the message is dropped.
        if (OnSSLStatus != null) {
            SsmtpSSLStatusEventArgs e = new SsmtpSSLStatusEventArgs();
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
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
        }
    }

	/// <summary>
	///  Allows an external agent to invoke the OnStartTransfer event.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction)   {
        // Paired with FireEndTransfer; both carry only the direction value.
        if (OnStartTransfer != null) {
            SsmtpStartTransferEventArgs e = new SsmtpStartTransferEventArgs();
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
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
        }
    }

    /// <summary>
    ///  Allows an external agent to invoke the OnTransfer event.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone)   {
        // Passes bytes transferred as a long and percent done as an int, unchanged. No range check
        // happens here, so handlers see exactly what the caller passed.
        if (OnTransfer != null) {
            SsmtpTransferEventArgs e = new SsmtpTransferEventArgs();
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
                    SsmtpErrorEventArgs e2 = new SsmtpErrorEventArgs();
                    e2._ErrorCode = (int) ex2.GetCode();
                    e2._Description = (string) ex2.GetDescription();
                    OnError(this, e2);
                }
                obj.ReportException((Exception)ex2);
            }
        }
    }
#endregion

        #region "Properties"

        /// <summary>
        /// This property controls the invoker. Leave null (default) to raise events directly; set to a valid Control to synchronize event calls through it.
        /// </summary>
        [Browsable(true), DefaultValue(null), Description("If set to a valid Control, all event calls are synchronized through it.")]
        public Control InvokeThrough {
            // Every Fire method reads this on each raise, so a change takes effect from the next
            // event.
            get { return invoker; } set { invoker = value; }}
        /// <summary>
        /// Null means handlers run on whatever thread raises the event.
        /// </summary>
        private Control invoker;

        /// <summary>
        /// SyncRoot object for synchronizing access.
        /// </summary>
        /// <remarks>
        /// This object can be used to synchronize access to the component. This would only need to be done if the component were accessed by multiple Threads.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Description("Gets or sets an object that can be used to synchronize access to this component.")]
        public Object SyncRoot {
            // Both directions go straight to the engine; this wrapper's own syncObj field is not
            // read or changed here.
            get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); }
        }
        		
		/// <summary>
		/// This is the selected certificate.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The current selected certificate.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
				public Certificate Certificate {
		// Each read wraps the engine's handle in a new Certificate, so two reads return two
		// distinct wrapper objects. A null handle yields null.
		get {
			try {
				CertificateHandle val = obj.GetCertificate();
				return (val != null) ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
								// The setter passes the wrapped handle from Unwrap, or null when
								// value is null.
								obj.SetCertificate(value != null ? value.Unwrap() : null);
				            }
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The Windows Forms designer calls this by name to decide whether to write Certificate. It
		/// goes through the getter, so an engine error here surfaces as ValroNixSsmtpException
		/// during serialization.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() {
			return (this.Certificate == null) ? false : true;
		}
		
		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
				public Firewall Firewall {
		// Uses the same wrap-on-read and Unwrap-on-write pattern as Certificate, with
		// FirewallSettings as the engine type.
		get {
			try {
				FirewallSettings val = obj.GetFirewall();
				return (val != null) ? new Firewall(val) : null;
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
								obj.SetFirewall(value != null ? value.Unwrap() : null);
				            }
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Firewall is written by the designer only when the engine reports settings.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return (this.Firewall == null) ? false : true;
		}
		
		/// <summary>
		/// Collection of RFC822-encoded headers of the message.
		/// </summary>
		[Browsable(false)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Collection of RFC822-encoded headers of the message.")]
				public HeaderList MessageHeaders {
		get {
			try {
								// A new HeaderList over the engine's headers is created on every
								// read. This property and MessageRecipients throw
								// ValroNixException rather than ValroNixSsmtpException.
								return new HeaderList(obj.GetHeaders(), true);
				            }
			catch (EngineException e) {
				throw new ValroNixException(e);
			}
		}
		
				}
		
		/// <summary>
		/// The collection of recipients of the message.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The collection of recipients of the message.")]
				public MessageRecipientList MessageRecipients {
		get {
			try {
								// Built with false as the second argument, where MessageHeaders
								// passes true.
								return new MessageRecipientList(obj.GetRecipients(), false);
				            }
			catch (EngineException e) {
				throw new ValroNixException(e);
			}
		}
		
				}
		
		/// <summary>
		/// The server certificate accepted by the component.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
				public Certificate SSLAcceptServerCert {
		// Uses the same wrap-on-read pattern as Certificate, stored through the engine's
		// accept-server-cert setting.
		get {
			try {
				CertificateHandle val = obj.GetSslAcceptServerCert();
				return (val != null) ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
								obj.SetSslAcceptServerCert(value != null ? value.Unwrap() : null);
				            }
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Serialized only when a certificate is present.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return (this.SSLAcceptServerCert == null) ? false : true;
		}
		
		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The certificate to be used during SSL negotiation.")]
		[Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
				public Certificate SSLCert {
		// Certificate used on the client side of SSL negotiation, stored and wrapped like
		// Certificate.
		get {
			try {
				CertificateHandle val = obj.GetSslCert();
				return (val != null) ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
								obj.SetSslCert(value != null ? value.Unwrap() : null);
				            }
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return (this.SSLCert == null) ? false : true;
		}
		
		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
				public Certificate SSLServerCert {
		// Read-only view of the engine's server certificate; there is no setter.
		get {
			try {
				CertificateHandle val = obj.GetSslServerCert();
				return (val != null) ? new Certificate(val) : null;
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
				}
		
		/// <summary>
		/// Returns false so the designer never writes this read-only value.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}
		
		/// <summary>
		/// A switch allowing the component to use ESMTP features (SMTP extensions).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue(true)]
		[Description("A switch allowing the component to use ESMTP features (SMTP extensions).")]
				public bool AllowExtensions {
		get {
			try {
				// Maps to the engine's EHLO switch through GetUseEhlo and SetUseEhlo.
				return obj.GetUseEhlo();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetUseEhlo(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Used when connecting to the mail server.
		/// </summary>
		/// <remarks>
		/// This property indicates the authorization mechanisms that will be attempted by the component in order to authenticate with the mail server.
		/// </remarks>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(SsmtpAuthMechanisms.amUserPassword)]
		[Description("Used when connecting to the mail server.")]
				public SsmtpAuthMechanisms AuthMechanism {
		get {
			try {
				// The engine's integer is cast to the enum without a range check, so an undefined
				// value comes back as an unnamed enum value rather than an error.
				return (SsmtpAuthMechanisms) obj.GetAuthMechanism();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				// The enum's integer value goes to the engine as is.
				obj.SetAuthMechanism((int) value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// A comma separated list of addresses for blind carbon copies (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("A comma separated list of addresses for blind carbon copies (optional).")]
				public string BCc {
		get {
			try {
				return obj.GetBccAddress();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetBccAddress(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// A comma separated list of addresses for carbon copies (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("A comma separated list of addresses for carbon copies (optional).")]
				public string Cc {
		get {
			try {
				return obj.GetCcAddress();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetCcAddress(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Used to send additional commands directly to the server.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("Used to send additional commands directly to the server.")]
				public string Command {
		get {
			try {
				// The getter returns an empty string; the assigned text is not kept.
				return "";
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				// Each assignment is passed to SendRawCommand at once, so assigning the same text
				// twice calls it twice.
				obj.SendRawCommand(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Shows whether the component is connected.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue(false)]
		[Description("Shows whether the component is connected.")]
				public bool Connected {
		get {
			try {
				// The getter asks IsConnected on each read. The setter is a request through
				// SetConnected, not a stored flag.
				return obj.IsConnected();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetConnected(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Email address to send to which to send a delivery notification.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("Email address to send to which to send a delivery notification.")]
				public string DeliveryNotificationTo {
		get {
			try {
				// Backed by the engine's return-receipt setting.
				return obj.GetReturnReceiptTo();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetReturnReceiptTo(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Textual description of the encrypting algorithm.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("3DES")]
		[Description("Textual description of the encrypting algorithm.")]
				public string EncryptingAlgorithm {
		get {
			try {
				return obj.GetEncryptingAlgorithm();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetEncryptingAlgorithm(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The email address of the sender (required).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("The email address of the sender (required).")]
				public string From {
		get {
			try {
				return obj.GetFromAddress();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetFromAddress(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The current status of the component.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The current status of the component.")]
		[ReadOnly(true)]
		[DefaultValue(true)]
				public bool Idle {
		get {
			try {
				// Queried from the engine on each read; there is no setter.
				return obj.IsIdle();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
				}
		
		/// <summary>
		/// Importance of the mail message (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(SsmtpImportances.miUnspecified)]
		[Description("Importance of the mail message (optional).")]
				public SsmtpImportances Importance {
		get {
			try {
				// Cast without a range check, like AuthMechanism.
				return (SsmtpImportances) obj.GetImportance();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetImportance((int) value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Specifies whether to include the signer's certificate with the signed message.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(true)]
		[Description("Specifies whether to include the signer's certificate with the signed message.")]
				public bool IncludeCertificate {
		get {
			try {
				return obj.GetIncludeCertificate();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetIncludeCertificate(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Specifies whether to include the signer's certificate chain with the signed message.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(false)]
		[Description("Specifies whether to include the signer's certificate chain with the signed message.")]
				public bool IncludeChain {
		get {
			try {
				return obj.GetIncludeChain();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetIncludeChain(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The last reply from the server.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Description("The last reply from the server.")]
		[ReadOnly(true)]
				public string LastReply {
		get {
			try {
				// Read-only; returns whatever reply text the engine last stored.
				return obj.GetLastReply();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
				}
		
		/// <summary>
		/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
				public string LocalHost {
		get {
			try {
				return obj.GetLocalHost();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetLocalHost(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The server port for SMTP (default 25).
		/// </summary>
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue(25)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The server port for SMTP (default 25).")]
				public int MailPort {
		get {
			try {
				// The constructor never sets this, so the starting value comes from the engine;
				// DefaultValue(25) only guides the designer.
				return obj.GetMailPort();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetMailPort(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The name or address of a mail server (mail relay).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("The name or address of a mail server (mail relay).")]
				public string MailServer {
		get {
			try {
				return obj.GetMailServer();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetMailServer(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Provides a way to set the raw message content.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[Description("Provides a way to set the raw message content.")]
				public byte[] MessageB {
		get {
			try {
				// Returns the array from GetMessageBytes. Message reads the same storage as text.
				return obj.GetMessageBytes();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				// The setter clones the caller's array, so later changes to that array do not
				// reach the engine. Null is passed on as null.
				obj.SetMessageBytes((value != null) ? (byte[]) value.Clone() : null);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
				/// <summary>
		/// Provides a way to set the raw message content.
		/// </summary>
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Provides a way to set the raw message content.")]
						public string Message {
			get {
				try {
					// Text is decoded from the same bytes MessageB holds, using the engine's
					// current charset, so a different charset changes what this returns.
					return CertificateTextDecoder.ToText(obj.GetMessageBytes(), obj.GetCharset());
                }
				catch (EngineException e) {
					throw new ValroNixSsmtpException(e);
				}
			}
			
			set {
				try {
					// Encodes with the engine charset and stores through SetMessageBytes,
					// replacing any raw content set through MessageB.
					obj.SetMessageBytes(CertificateTextDecoder.ToBytes(value, obj.GetCharset()));
				}
				catch (EngineException e) {
					throw new ValroNixSsmtpException(e);
				}
			}
						
		}
		/// <summary>
		/// Public method outside the Methods region, so it skips the rtk_pass gate. It stores the
		/// result of ByteSegments.SubArray(value, offset, length) as the raw message.
		/// </summary>
		public void SetMessage(byte[] value, int offset, int length) {
			try {
				obj.SetMessageBytes(ByteSegments.SubArray(value,offset,length));
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}

		/// <summary>
		/// Date of the mail message (optional).
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("*")]
		[Description("Date of the mail message (optional).")]
				public string MessageDate {
		get {
			try {
				// The constructor never sets this; the DefaultValue of "*" only guides the
				// designer, and the starting value comes from the engine.
				return obj.GetDateHeader();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetDateHeader(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// String representation of RFC822-encoded headers of the message.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("String representation of RFC822-encoded headers of the message.")]
		[ReadOnly(true)]
				public string MessageHeadersString {
		get {
			try {
				// Read-only text form of the headers, taken from GetHeaderText.
				return obj.GetHeaderText();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
				}
		
		/// <summary>
		/// The Message Identifier for the message.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("*")]
		[Description("The Message Identifier for the message.")]
				public string MessageId {
		get {
			try {
				// Like MessageDate, this has a designer default of "*" and no constructor value.
				return obj.GetMessageId();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetMessageId(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// The full text of the message to send (without headers).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("The full text of the message to send (without headers).")]
				public string MessageText {
		get {
			try {
				// Separate from Message and MessageB: it uses GetMessageText and SetMessageText.
				return obj.GetMessageText();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetMessageText(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// An RFC 822 compliant string consisting of extra headers.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("An RFC 822 compliant string consisting of extra headers.")]
				public string OtherHeaders {
		get {
			try {
				return obj.GetOtherHeaders();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetOtherHeaders(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// A password for logon to the MailServer .
		/// </summary>
		/// <remarks>
		/// This property contains the password you supply when logging on to the MailServer .
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("A password for logon to the MailServer .")]
				public string Password {
		get {
			try {
				// Hidden from designer serialization, so a password set in code is never written
				// into designer-generated files.
				return obj.GetPassword();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetPassword(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Priority of the mail message (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(SsmtpPriorities.epUnspecified)]
		[Description("Priority of the mail message (optional).")]
				public SsmtpPriorities Priority {
		get {
			try {
				return (SsmtpPriorities) obj.GetPriority();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetPriority((int) value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Email address to send a read receipt to.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("Email address to send a read receipt to.")]
				public string ReadReceiptTo {
		get {
			try {
				// Backed by the engine's disposition-notification setting.
				return obj.GetDispositionNotificationTo();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetDispositionNotificationTo(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}



		/// <summary>
		/// A mail address to which to reply (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("A mail address to which to reply (optional).")]
				public string ReplyTo {
		get {
			try {
				return obj.GetReplyTo();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetReplyTo(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Sets the Return-Path to be used for sending email.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("Sets the Return-Path to be used for sending email.")]
				public string ReturnPath {
		get {
			try {
				return obj.GetReturnPath();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetReturnPath(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// A comma separated list of addresses for destinations (required).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("A comma separated list of addresses for destinations (required).")]
				public string SendTo {
		get {
			try {
				// Backed by the engine's To address; the constructor starts it empty.
				return obj.GetToAddress();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetToAddress(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Sensitivity of the mail message (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(SsmtpSensitivities.esUnspecified)]
		[Description("Sensitivity of the mail message (optional).")]
				public SsmtpSensitivities Sensitivity {
		get {
			try {
				return (SsmtpSensitivities) obj.GetSensitivity();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetSensitivity((int) value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Textual description of the signature hash algorithm.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("SHA1")]
		[Description("Textual description of the signature hash algorithm.")]
				public string SigningAlgorithm {
		get {
			try {
				return obj.GetSigningAlgorithm();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetSigningAlgorithm(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// Determines how the component starts the SSL negotiation.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(SsmtpSSLStartModes.sslNone)]
		[Description("Determines how the component starts the SSL negotiation.")]
				public SsmtpSSLStartModes SSLStartMode {
		get {
			try {
				// The enum is cast to int for the engine. The constructor starts the engine at 3,
				// written directly as an int.
				return (SsmtpSSLStartModes) obj.GetSslStartMode();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetSslStartMode((int) value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}

                /// <summary>
		/// The subject of the mail message (optional).
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("The subject of the mail message (optional).")]
				public string Subject {
		get {
			try {
				return obj.GetSubject();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetSubject(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// A timeout for the component.
		/// </summary>
		[Browsable(true)]
		[Category("SSMTP")]
		[DefaultValue(60)]
		[Description("A timeout for the component.")]
				public int Timeout {
		get {
			try {
				// Reads GetTimeout but writes SetConnectionTimeout; the constructor also writes 60
				// through SetConnectionTimeout.
				return obj.GetTimeout();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetConnectionTimeout(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
				}
		
		/// <summary>
		/// A user identifier to login as in the MailServer .
		/// </summary>
		/// <remarks>
		/// This property contains the user that will supplied when logging on to the MailServer .
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("SSMTP")]
		[DefaultValue("")]
		[Description("A user identifier to login as in the MailServer .")]
				public string User {
		get {
			try {
				// Hidden from designer serialization like Password.
				return obj.GetUserName();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		set {
			try {
				obj.SetUserName(value);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		}
				#endregion
				
		#region Methods
		
		/// <summary>
		/// Every method in this region opens with the same gate. While rtk_pass is false, it
		/// validates rtk (which may be null) with LicenseKeyStore.Validate, and only a normal
		/// return sets rtk_pass, so the check runs once per instance after it succeeds.
		/// </summary>
		public void AddRecipientCert(/* in */ byte[] certEncoded)  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// The encoded certificate goes to the engine as given; no copy is made here.
				obj.AddRecipientCert(certEncoded);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		public string Config(string configurationString) {
            if ( ! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
            // Only an exact, case-sensitive match on "NodeID" is answered by ComponentInfo without
            // reaching the engine; any other string, including "nodeid", goes to obj.Config.
            if (configurationString == "NodeID") {
                return ComponentInfo.GetNodeId(); 
            }
			try {
		return obj.Config(configurationString);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}

		/// <summary>
		/// Connects to the MailServer .
		/// </summary>
		public void Connect()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// Connect and Disconnect pass straight to the engine; the Connected setter reaches
				// the engine through SetConnected instead.
				obj.Connect();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Disconnects from the MailServer .
		/// </summary>
		public void Disconnect()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.Disconnect();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Processes events from the internal message queue.
		/// </summary>
		public void DoEvents()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.DoEvents();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Encrypts the existing MessageText  and places it back inside MessageText .
		/// </summary>
		public void Encrypt()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// Calls only the engine's Encrypt step, whereas SignAndEncrypt makes a single
				// combined call.
				obj.Encrypt();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Gets a list of the users in a mailing list.
		/// </summary>
		/// <remarks>
		/// Results are returned via the Expand event.
		/// </remarks>
		public void Expand(string emailAddress)  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.ExpandAddress(emailAddress);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Interrupt the current method.
		/// </summary>
		public void Interrupt()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// Interrupt is gated as well, so the very first call on an instance may run
				// license validation before it reaches the engine.
				obj.Interrupt();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Processes messages from the external queue.
		/// </summary>
		public void ProcessQueue(string queueDir)  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// The directory string reaches the engine's SendQueuedFiles unchanged.
				obj.SendQueuedFiles(queueDir);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Queues messages to be sent.
		/// </summary>
		public string Queue(string queueDir)  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
		// Returns whatever EnqueueMessage gives back for the directory.
		return obj.EnqueueMessage(queueDir);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Resets the message headers.
		/// </summary>
		public void ResetHeaders()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// Delegates to the engine's general Reset call.
				obj.Reset();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Sends a mail message through the SMTP server.
		/// </summary>
		public void Send()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.Send();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Sends the MessageText  to both the terminal and email.
		/// </summary>
		public void SendToTerminalAndEmail()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// Each terminal-related method maps to a differently named engine call:
				// SendSamlMail here, and SendSendMail and SendSomlMail in the next two methods.
				obj.SendSamlMail();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Sends the MessageText  to the terminal only.
		/// </summary>
		public void SendToTerminalOnly()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.SendSendMail();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Sends the MessageText  to the terminal or the email.
		/// </summary>
		public void SendToTerminalOrEmail()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.SendSomlMail();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// The input stream for the message content.
		/// </summary>
		public void SetMessageStream(/* in */ System.IO.Stream messageStream)  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// The explicit cast to MessageStreamAdapter runs before the engine call. An
				// InvalidCastException from it is not an EngineException, so it leaves the method
				// unwrapped.
				obj.AttachStream((MessageStreamAdapter) messageStream);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Signs the existing MessageText  and places it back inside MessageText .
		/// </summary>
		public void Sign()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				obj.Sign();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Signs and encrypts the existing MessageText  and places it back inside MessageText .
		/// </summary>
		public void SignAndEncrypt()  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// One engine call performs both the signing and the encryption step.
				obj.SignAndEncrypt();
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		/// <summary>
		/// Checks whether an email address is available or not.
		/// </summary>
		public void Verify(string emailAddress)  {
            if (! rtk_pass) {
                LicenseKeyStore.Validate(23, typeof (Ssmtp), rtk);
                rtk_pass = true;
            }
			try {
				// The outcome stays inside the engine; this wrapper returns nothing.
				obj.VerifyAddress(emailAddress);
			}
			catch (EngineException e) {
				throw new ValroNixSsmtpException(e);
			}
		}
		
		#endregion

    }
}
