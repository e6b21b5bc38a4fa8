/*
 * Exposes an IMAP mail client with message decryption and signature checks as a designer-friendly
 * Component, forwarding most properties and methods to a private SimapEngine. The constructor
 * builds that engine, seeds its start values and then settles licensing by one of four paths.
 * Public methods, but not properties, repeat a runtime key check until one succeeds. The engine
 * calls back through the public Fire methods, which build event-args objects, optionally marshal
 * the handler onto the InvokeThrough control's thread while holding the shared sync object, and
 * turn handler exceptions into OnError plus an engine report. Engine failures reach callers
 * wrapped as ValroNixSimapException or, for collection getters, ValroNixException.
 */
namespace nsoftware.ValroNix {
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Design;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.IO;
	/// <summary>
	/// LicenseManager.Validate in the constructor uses the provider named by this attribute, so
	/// SimapExtraValues decides whether that branch gets a License or throws. DefaultEvent makes
	/// OnTransfer the handler a designer creates on double-click.
	/// </summary>
	[LicenseProvider(typeof(SimapExtraValues))]
	[DefaultEvent("OnTransfer")]
	public class Simap : Component, App.Exceptions.IConnectionEventSink, App.Exceptions.ISecureEventSink, App.Exceptions.ImapEventSink, App.Exceptions.IComponentOptions {
		/// <summary>
		/// Engine that does the actual work, built with this component and syncObj. It is assigned
		/// once in the constructor and disposed in MyDispose. Callers never see its EngineException
		/// directly, because each member wraps it.
		/// </summary>
		private App.Exceptions.SimapEngine obj;
		/// <summary>
		/// Static key for LicenseManager.LockContext and UnlockContext. Both calls must receive the
		/// same object, so one readonly instance is shared by every Simap.
		/// </summary>
		static private readonly object licenseManagerLock = new object();
		/// <summary>
		/// Private monitor shared with the engine at construction and locked by each Fire method
		/// while it waits for a marshaled handler. Assigning SyncRoot changes the engine's sync
		/// root but not this field, so event marshaling keeps locking this object.
		/// </summary>
		private object syncObj;
		private static object GetHttpContextBase() {
			return null;
		}
		/// <summary>
		/// Any exception from the lookup is swallowed and reported as null, so the constructor's
		/// branch test can call this without its own guard.
		/// </summary>
		private static object GetHttpContext() {
			try {
				return GetHttpContextBase();
			} catch {
				return null;
			}
		}
		/// <summary>
		/// The three shorthand constructors all chain to the two-argument one, passing null for
		/// whichever of container and key they lack.
		/// </summary>
		public Simap() : this(null, null) {}
		public Simap(string rtk) : this(null, rtk) {}
		public Simap(System.ComponentModel.IContainer container) : this(container, null) {}
		/// <summary>
		/// Runtime key. It comes from the constructor argument or RuntimeLicense, is filled on
		/// demand by the RuntimeLicense getter, and is passed to LicenseKeyStore.Validate by the
		/// first method call while rtk_pass is false.
		/// </summary>
		private string rtk;
		/// <summary>
		/// Becomes true once a key check succeeds. Methods test it before touching the engine;
		/// properties do not. It stays false after the two LicenseManager branches, so those
		/// instances validate rtk again on their first method call.
		/// </summary>
		private bool rtk_pass = false;
		public Simap(System.ComponentModel.IContainer container, string rtk) {
			// Joining the container first means disposing the container also disposes this
			// component and runs MyDispose.
			if (container != null)
				container.Add(this);
			// An EngineException while seeding start values is swallowed and construction goes on
			// to licensing. obj is assigned before any setter runs, so it is non-null unless the
			// engine constructor itself threw.
			try {
				// The same object is kept in syncObj and handed to the engine, so event marshaling
				// and the engine share one monitor.
				syncObj = new object();
				obj = new App.Exceptions.SimapEngine(this, syncObj);
				// The designer compares each property with its DefaultValue attribute to decide
				// what to serialize. A start value changed here, such as Mailbox "Inbox",
				// SigningAlgorithm "SHA1" or the timeout of 60, therefore needs the matching
				// attribute changed too.
				obj.SetAuthMechanism(0);
				obj.SetFetchPartsEnabled(false);
				obj.SetLocalFile("");
				obj.SetMailboxName("Inbox");
				obj.SetMailServer("");
				obj.SetMessageSet("");
				obj.SetOverwrite(false);
				obj.SetPassword("");
				obj.SetSigningAlgorithm("SHA1");
				obj.SetSortCriteria("");
				obj.SetSslStartMode(3);
				obj.SetConnectionTimeout(60);
				obj.SetUserName("");
			}
			catch (App.Exceptions.EngineException x) { }
			// Licensing is tried in order: an existing runtime license, then an explicit key, then
			// the runtime-context path, then standard LicenseManager validation. Only the first
			// two set rtk_pass here.
			if (App.Exceptions.ClientContext.HasRuntimeLicense()) {
				rtk_pass = true;
			}
			else if (rtk != null) {
				// The key is stored before Validate runs. If Validate throws, the exception leaves
				// the constructor with rtk set and rtk_pass still false.
				this.rtk = rtk;
				App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk);
				rtk_pass = true;
			}
			else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// Locking on the LicenseManager type serializes this swap of the process-wide
				// CurrentContext with other code that locks the same type.
				lock (typeof(System.ComponentModel.LicenseManager)) {
					// The current context is saved so the finally block can restore it whether
					// Validate succeeds or throws.
					System.ComponentModel.LicenseContext savedContext = System.ComponentModel.LicenseManager.CurrentContext;
					try {
						// RuntimeLicenseContext replaces the process-wide context only for the
						// Validate call below, and it must not outlive this block.
						System.ComponentModel.LicenseManager.CurrentContext = new App.Exceptions.RuntimeLicenseContext();
						// LockContext stops other code from replacing CurrentContext while
						// Validate runs with the temporary context installed.
						System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
						// Failures here fall into the empty catch and the returned License is
						// dropped, so lob stays null and rtk_pass stays false. The first method
						// call then checks again with rtk.
						System.ComponentModel.LicenseManager.Validate(typeof(Simap), this);
					}
					catch (Exception) {}
					finally {
						// Unlocking must come before the context is restored, because
						// LicenseManager refuses to change CurrentContext while it is locked by
						// another key.
						System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
						System.ComponentModel.LicenseManager.CurrentContext = savedContext;
					}
				}
			}
			else {
				// LicenseManager.Validate throws LicenseException when the provider grants no
				// license, which aborts construction. The License it returns is kept in lob so
				// MyDispose can release it.
				lob = System.ComponentModel.LicenseManager.Validate(typeof(Simap), this);
			}
		}

		/// <summary>
		/// Releases the license object first and nulls it, so a repeated call skips it. obj is
		/// disposed but left assigned.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null)
				obj.Dispose();
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DefaultValue("")]
		[Category("SIMAP")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense {
			get {
				// A null or empty key triggers a lookup through LicenseKeyStore.b, and its result
				// replaces rtk. Exceptions from the lookup are swallowed, and a still-null rtk is
				// reported as an empty string, so the getter never returns null.
				if (rtk == null || rtk.Length <= 0) {
					try {
						int ret_code = 0;
						rtk = App.Exceptions.LicenseKeyStore.b(31, typeof(Simap), ref ret_code);
					}
					catch (Exception) {}
					if (rtk == null)
						return "";
				}
				return rtk;
			}
			// Null and empty assignments are ignored and keep the current key. "-" is first
			// stored, because it is non-empty, and then cleared to null, so the next read of the
			// getter performs the lookup again.
			set {
				if (value != null && value.Length > 0)
					rtk = value;
				if (value == "-") {
					rtk = null;
				}
			}
		}
		/// <summary>
		/// License from standard LicenseManager validation. Only the constructor's last branch
		/// assigns it, and MyDispose disposes and clears it.
		/// </summary>
		private System.ComponentModel.License lob;

		/// <summary>
		/// MyDispose runs inside try so that base.Dispose in the finally block still runs, and
		/// removes the component from its site, even if disposing the engine throws.
		/// </summary>
		override protected void Dispose(bool disposing) {
			try {
				MyDispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}

		[Editor(typeof(AboutSimapTypeEditor), typeof(UITypeEditor))]
		[DefaultValue("IP*Works! S/MIME V9 - www.vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		[ParenthesizePropertyName(true)]
		public string About {
			// Returns a fixed product and build string. The setter discards any value, so the
			// property exists only for display through AboutSimapTypeEditor.
			get {
				return "IP*Works! S/MIME V9 [Build 5962]";
			}
			set {
			}
		}
		/// <summary>
		/// Backing delegate for OnConnectionStatus. FireConnectionStatus tests it for null before
		/// building arguments, so nothing is allocated when nobody listens.
		/// </summary>
		OnConnectionStatusHandler onConnectionStatus;
		public delegate void OnConnectionStatusHandler(object sender, SimapConnectionStatusEventArgs e);
		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus {
			// Synchronized on an instance accessor locks this component, so concurrent add and
			// remove calls cannot lose a handler. The Fire methods read the field without taking
			// that lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onConnectionStatus += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onConnectionStatus -= value; }
		}

		/// <summary>
		/// Raised by FireEndTransfer with only the transfer direction. It pairs with
		/// OnStartTransfer, which carries the same direction value.
		/// </summary>
		OnEndTransferHandler onEndTransfer;
		public delegate void OnEndTransferHandler(object sender, SimapEndTransferEventArgs e);
		[Description("Fired when the message or the part data finishes transferring.")]
		public event OnEndTransferHandler OnEndTransfer {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onEndTransfer += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onEndTransfer -= value; }
		}

		/// <summary>
		/// Besides FireError, every other Fire method invokes this delegate from its catch block
		/// when a handler throws. Those calls run directly on the current thread, not through
		/// InvokeThrough.
		/// </summary>
		OnErrorHandler onError;
		public delegate void OnErrorHandler(object sender, SimapErrorEventArgs e);
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onError += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onError -= value; }
		}

		/// <summary>
		/// Raised by FireHeader once per call with one field name and its value.
		/// </summary>
		OnHeaderHandler onHeader;
		public delegate void OnHeaderHandler(object sender, SimapHeaderEventArgs e);
		[Description("Fired every time a header line comes in.")]
		public event OnHeaderHandler OnHeader {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onHeader += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onHeader -= value; }
		}

		/// <summary>
		/// Raised by FireMailboxACL with the mailbox, the user and that user's rights string,
		/// passed through unchanged from the engine.
		/// </summary>
		OnMailboxACLHandler onMailboxACL;
		public delegate void OnMailboxACLHandler(object sender, SimapMailboxACLEventArgs e);
		[Description("Fires for each set of access control rights returned by the server.")]
		public event OnMailboxACLHandler OnMailboxACL {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onMailboxACL += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onMailboxACL -= value; }
		}

		/// <summary>
		/// Raised by FireMailboxList with the mailbox name, hierarchy separator and flags string
		/// for one mailbox per call.
		/// </summary>
		OnMailboxListHandler onMailboxList;
		public delegate void OnMailboxListHandler(object sender, SimapMailboxListEventArgs e);
		[Description("Fired for each mailbox received through the ListMailboxes and ListSubscribedMailboxes methods.")]
		public event OnMailboxListHandler OnMailboxList {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onMailboxList += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onMailboxList -= value; }
		}

		/// <summary>
		/// Raised by FireMessageInfo with identifier, subject, date, sender, flags and size for one
		/// message per call.
		/// </summary>
		OnMessageInfoHandler onMessageInfo;
		public delegate void OnMessageInfoHandler(object sender, SimapMessageInfoEventArgs e);
		[Description("Fired with information for the message(s) retrieved by the server.")]
		public event OnMessageInfoHandler OnMessageInfo {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onMessageInfo += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onMessageInfo -= value; }
		}

		/// <summary>
		/// Raised by FireMessagePart with nine per-part values, including size as a long and the
		/// raw parameters string.
		/// </summary>
		OnMessagePartHandler onMessagePart;
		public delegate void OnMessagePartHandler(object sender, SimapMessagePartEventArgs e);
		[Description("Fired for each message part when FetchMessageInfo is called.")]
		public event OnMessagePartHandler OnMessagePart {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onMessagePart += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onMessagePart -= value; }
		}

		/// <summary>
		/// Raised by FirePITrail with a direction value and one protocol line, so handlers can log
		/// the exchange with the server.
		/// </summary>
		OnPITrailHandler onPITrail;
		public delegate void OnPITrailHandler(object sender, SimapPITrailEventArgs e);
		[Description("Traces the commands sent to the mail server, and the respective replies.")]
		public event OnPITrailHandler OnPITrail {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onPITrail += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onPITrail -= value; }
		}

		/// <summary>
		/// This is the only event whose handler result flows back to the engine.
		/// FireSSLServerAuthentication copies the args' acceptance value into the caller's array
		/// after the handlers run.
		/// </summary>
		OnSSLServerAuthenticationHandler onSSLServerAuthentication;
		public delegate void OnSSLServerAuthenticationHandler(object sender, SimapSSLServerAuthenticationEventArgs e);
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onSSLServerAuthentication += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onSSLServerAuthentication -= value; }
		}

		/// <summary>
		/// Raised by FireSSLStatus with a single progress message string.
		/// </summary>
		OnSSLStatusHandler onSSLStatus;
		public delegate void OnSSLStatusHandler(object sender, SimapSSLStatusEventArgs e);
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onSSLStatus += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onSSLStatus -= value; }
		}

		/// <summary>
		/// Raised by FireStartTransfer with the transfer direction before data moves.
		/// </summary>
		OnStartTransferHandler onStartTransfer;
		public delegate void OnStartTransferHandler(object sender, SimapStartTransferEventArgs e);
		[Description("Fired when the message or the part data starts transferring.")]
		public event OnStartTransferHandler OnStartTransfer {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onStartTransfer += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onStartTransfer -= value; }
		}

		/// <summary>
		/// Default designer event. FireTransfer passes direction, bytes so far, percent done and
		/// the chunk text.
		/// </summary>
		OnTransferHandler onTransfer;
		public delegate void OnTransferHandler(object sender, SimapTransferEventArgs e);
		[Description("Fired while the message gets transferred from the MailServer .")]
		public event OnTransferHandler OnTransfer {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onTransfer += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onTransfer -= value; }
		}


		/// <summary>
		/// Control used for thread marshaling. When it is null, or the caller already runs on its
		/// thread, handlers run directly on the thread that called the Fire method.
		/// </summary>
		private Control invoker;
[Description("If set to a valid Control, all event calls are synchronized through it.")]
[DefaultValue(null)]
[Browsable(true)]
		public Control InvokeThrough {
			get { return invoker; }
			set { invoker = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[Browsable(false)]
		public object SyncRoot {
			// Delegates to the engine in both directions. The Fire methods keep locking the
			// private syncObj field whatever value is assigned here.
			get { 
				return obj.GetSyncRoot(); 
			}
			set { 
				obj.SetSyncRoot(value); 
			}
		}


		/// <summary>
		/// Engine callback for connection state changes. Like every public Fire method, it is
		/// hidden from editors by EditorBrowsable(Never) and does nothing when no handler is
		/// attached.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			SimapConnectionStatusEventArgs e = null;
			// The null test skips building arguments and reading the engine charset when nobody
			// has subscribed.
			if (onConnectionStatus != null) {
				e = new SimapConnectionStatusEventArgs();
				// Each args object receives the engine's charset as it stands at the moment of
				// firing.
				e.Charset = obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					// InvokeRequired is true only when the calling thread differs from the
					// control's thread. In that case the handler is queued with BeginInvoke, and
					// this thread holds syncObj until the call finishes.
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onConnectionStatus, new object[]{this, e});
							// Polls IsCompleted and waits briefly on syncObj between checks. The
							// engine thread therefore does not go on until the UI-thread handler
							// is done with e.
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							// EndInvoke closes the asynchronous call. Anything it throws lands in
							// the catch below, just like an exception from a direct handler call.
							invoker.EndInvoke(ar);
						}
					}
					else
						onConnectionStatus(this, e);
				}
				catch (Exception ex) {
					// A handler exception becomes an EngineException with code -1 and a prefixed
					// message. For example, a handler throwing "boom" yields "External application
					// error: boom".
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					// OnError is raised directly on this thread. If that handler throws, the
					// exception leaves this method and ReportException is not reached.
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					// ReportException runs after OnError, so error handlers see the failure before
					// the engine receives it.
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback at the end of a transfer. The direction value is passed to handlers
		/// unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			SimapEndTransferEventArgs e = null;
			if (onEndTransfer != null) {
				e = new SimapEndTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onEndTransfer, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onEndTransfer(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for errors. It shares the marshaling steps of the other Fire methods but
		/// handles handler failures differently.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			SimapErrorEventArgs e = null;
			if (onError != null) {
				e = new SimapErrorEventArgs();
				e.Charset = obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onError, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onError(this, e);
				}
				catch (Exception ex) {
					// An exception thrown by an error handler is only wrapped and reported.
					// OnError is not raised again, because that would call the same failing
					// handler.
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for each header line. Field and value reach the handler exactly as the
		/// engine supplies them.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(string field, string value) {
			SimapHeaderEventArgs e = null;
			if (onHeader != null) {
				e = new SimapHeaderEventArgs();
				e.Charset = obj.GetCharset();
				e._Field = field;
				e._Value = value;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onHeader, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onHeader(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for access-control entries. Mailbox, user and rights reach the handler
		/// unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMailboxACL(string mailbox, string user, string rights) {
			SimapMailboxACLEventArgs e = null;
			if (onMailboxACL != null) {
				e = new SimapMailboxACLEventArgs();
				e.Charset = obj.GetCharset();
				e._Mailbox = mailbox;
				e._User = user;
				e._Rights = rights;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onMailboxACL, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onMailboxACL(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for each listed mailbox. Name, separator and flags reach the handler as
		/// given.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMailboxList(string mailbox, string separator, string flags) {
			SimapMailboxListEventArgs e = null;
			if (onMailboxList != null) {
				e = new SimapMailboxListEventArgs();
				e.Charset = obj.GetCharset();
				e._Mailbox = mailbox;
				e._Separator = separator;
				e._Flags = flags;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onMailboxList, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onMailboxList(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for per-message summaries. The size stays a long, so messages over 2 GB
		/// are not truncated on the way to the handler.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size) {
			SimapMessageInfoEventArgs e = null;
			if (onMessageInfo != null) {
				e = new SimapMessageInfoEventArgs();
				e.Charset = obj.GetCharset();
				e._MessageId = messageId;
				e._Subject = subject;
				e._MessageDate = messageDate;
				e._From = from;
				e._Flags = flags;
				e._Size = size;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onMessageInfo, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onMessageInfo(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for each message part. All nine values are copied into the args before
		/// the handler runs.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition) {
			SimapMessagePartEventArgs e = null;
			if (onMessagePart != null) {
				e = new SimapMessagePartEventArgs();
				e.Charset = obj.GetCharset();
				e._PartId = partId;
				e._Size = size;
				e._ContentType = contentType;
				e._Filename = filename;
				e._ContentEncoding = contentEncoding;
				e._Parameters = parameters;
				e._MultipartMode = multipartMode;
				e._ContentId = contentId;
				e._ContentDisposition = contentDisposition;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onMessagePart, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onMessagePart(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback for protocol tracing. Each call delivers one direction value and one
		/// message line.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePITrail(int direction, string message) {
			SimapPITrailEventArgs e = null;
			if (onPITrail != null) {
				e = new SimapPITrailEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._Message = message;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onPITrail, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onPITrail(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// The accept parameter is a one-element array used as an in/out slot. The handler's
		/// decision is written back into element 0.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			SimapSSLServerAuthenticationEventArgs e = null;
			if (onSSLServerAuthentication != null) {
				e = new SimapSSLServerAuthenticationEventArgs();
				e.Charset = obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// Only element 0 is read. An empty array throws here, outside the try, so that
				// exception reaches the engine unwrapped and no handler runs.
				e._Accept = accept[0];
				try {
					// When marshaled, the same e instance goes to the UI thread. Changes the
					// handler makes to acceptance are visible here once the wait loop ends.
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onSSLServerAuthentication, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onSSLServerAuthentication(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
				// The write-back runs after the try and catch, so a handler that changed
				// acceptance and then threw still counts. For example, the engine passes {false},
				// the handler sets acceptance to true, and the array becomes {true}. With no
				// handler attached, the array is left untouched.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		/// Engine callback for secure-connection progress. It carries one message string.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			SimapSSLStatusEventArgs e = null;
			if (onSSLStatus != null) {
				e = new SimapSSLStatusEventArgs();
				e.Charset = obj.GetCharset();
				e._Message = message;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onSSLStatus, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onSSLStatus(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback at the start of a transfer. The direction value is passed unchanged.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			SimapStartTransferEventArgs e = null;
			if (onStartTransfer != null) {
				e = new SimapStartTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onStartTransfer, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onStartTransfer(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Engine callback during transfers. bytesTransferred is a long and percentDone an int,
		/// both passed to handlers unchanged along with the text.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone, string text) {
			SimapTransferEventArgs e = null;
			if (onTransfer != null) {
				e = new SimapTransferEventArgs();
				e.Charset = obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				e._Text = text;
				try {
					if (invoker != null && invoker.InvokeRequired) {
						IAsyncResult ar;
						lock(syncObj) {
							ar = invoker.BeginInvoke(onTransfer, new object[]{this, e});
							while (!ar.IsCompleted) {
								App.Exceptions.ThreadWaiter.Wait(syncObj, 10);
							}
							invoker.EndInvoke(ar);
						}
					}
					else
						onTransfer(this, e);
				}
				catch (Exception ex) {
					App.Exceptions.EngineException ex2 = new App.Exceptions.EngineException(ex, -1, "External application error: " + ex.Message);
					if (onError != null) {
						SimapErrorEventArgs evt = new SimapErrorEventArgs();
						evt._ErrorCode = ex2.GetCode(); evt._Description = ex2.GetDescription();
						onError(this, evt);
					}
					obj.ReportException(ex2);
				}
			}
		}

		/// <summary>
		/// Certificate wrapper around the engine's certificate handle.
		/// </summary>
		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Category("SIMAP")]
		[Description("The current selected certificate.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate Certificate {
			get {
				try {
					App.Exceptions.CertificateHandle val = obj.GetCertificate();
					// Each read builds a new Certificate around the engine handle, so two reads
					// give distinct objects. A null handle reads as null.
					return (val == null) ? null : new Certificate(val);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// Assigning null passes null to the engine. Otherwise the wrapper's Unwrap
					// supplies the handle the engine stores.
					obj.SetCertificate((value == null) ? null : value.Unwrap());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		/// <summary>
		/// The designer finds ShouldSerialize methods by name and writes Certificate only when it
		/// is non-null. Each check reads the property through the engine.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeCertificate() {
			return !(Certificate == null);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("A set of properties related to firewall access.")]
		[Browsable(true)]
		[Category("SIMAP")]
		public Firewall Firewall {
			get {
				try {
					// A null settings object from the engine reads as null. Otherwise a new
					// Firewall wrapper is built on each read.
					App.Exceptions.FirewallSettings val = obj.GetFirewall();
					return (val == null) ? null : new Firewall(val);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetFirewall((value == null) ? null : value.Unwrap());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		/// <summary>
		/// Firewall settings are serialized only when the engine returns a non-null settings
		/// object.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() {
			return !(Firewall == null);
		}

		[Category("SIMAP")]
		[Description("Collection of mailboxes listed by the server.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public MailboxList MailboxList {
			get {
				try {
					// Each read builds a new list wrapper. Failures surface as ValroNixException,
					// not ValroNixSimapException, so callers catching only the latter miss errors
					// from the list getters.
					return new MailboxList(obj.GetMailboxEntries(), true);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixException(x);
				}
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("SIMAP")]
		[Description("Collection of RFC822-encoded headers of the message.")]
		[Browsable(false)]
		public HeaderList MessageHeaders {
			get {
				try {
					// The second constructor argument is false here, while the other list getters
					// in this class pass true.
					return new HeaderList(obj.GetHeaders(), false);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixException(x);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("SIMAP")]
		[Description("Collection of messages retrieved by FetchMessageInfo .")]
		public MessageInfoList MessageInfo {
			get {
				try {
					// The list reflects whatever the engine currently holds, so a new read after
					// another fetch may contain different entries.
					return new MessageInfoList(obj.GetMessageInfos(), true);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixException(x);
				}
			}
		}

		[Category("SIMAP")]
		[Description("Collection of message parts collected by FetchMessageInfo .")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public MessagePartList MessageParts {
			get {
				try {
					// Like the other list getters, this wraps the engine's collection in a new
					// object on each read.
					return new MessagePartList(obj.GetMessageParts(), true);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixException(x);
				}
			}
		}

		[Browsable(false)]
		[Category("SIMAP")]
		[Description("Collection of recipients for the current message.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public MessageRecipientList MessageRecipients {
			get {
				try {
					// Engine failures surface as ValroNixException, like the other collection
					// getters.
					return new MessageRecipientList(obj.GetMessageRecipients(), true);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixException(x);
				}
			}
		}

		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Category("SIMAP")]
		[Description("Contains the certificate of the message signer.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Certificate SignerCert {
			get {
				try {
					// Same pattern as Certificate. A null signer handle reads as null, and each
					// read returns a new wrapper.
					App.Exceptions.CertificateHandle val = obj.GetSignerCert();
					return (val == null) ? null : new Certificate(val);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetSignerCert((value == null) ? null : value.Unwrap());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		/// <summary>
		/// SignerCert is serialized only when the engine currently holds a signer certificate.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSignerCert() {
			return !(SignerCert == null);
		}

		[Browsable(false)]
		[Category("SIMAP")]
		[Description("The certificate chain of the signing certificate.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public CertificateList SignerCertChain {
			get {
				try {
					// Returns a new CertificateList over the engine's chain on each read.
					return new CertificateList(obj.GetSignerCertChain(), true);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixException(x);
				}
			}
		}

		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Category("SIMAP")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					// A null handle means no certificate is set to accept. Setting null clears it
					// in the engine.
					App.Exceptions.CertificateHandle val = obj.GetSslAcceptServerCert();
					return (val == null) ? null : new Certificate(val);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetSslAcceptServerCert((value == null) ? null : value.Unwrap());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		/// <summary>
		/// Serialized only when a certificate is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() {
			return !(SSLAcceptServerCert == null);
		}

		[Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("SIMAP")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					// Same handle-wrapping pattern as the other certificate properties.
					App.Exceptions.CertificateHandle val = obj.GetSslCert();
					return (val == null) ? null : new Certificate(val);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetSslCert((value == null) ? null : value.Unwrap());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		/// <summary>
		/// SSLCert is serialized only when one is set.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() {
			return !(SSLCert == null);
		}

		[Category("SIMAP")]
		[Description("The server certificate for the last established connection.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(true)]
		public Certificate SSLServerCert {
			get {
				try {
					// Read-only. It exposes the handle the engine holds for the last connection,
					// wrapped anew on each read.
					App.Exceptions.CertificateHandle val = obj.GetSslServerCert();
					return (val == null) ? null : new Certificate(val);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		/// <summary>
		/// Always false, so the designer never writes the server certificate. The engine fills it
		/// in during a connection rather than from design-time values.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() {
			return false;
		}


		[DefaultValue(SimapAuthMechanisms.amUserPassword)]
		[Description("The authentication mechanism to be used when connecting to the mail server.")]
		[Browsable(true)]
		[Category("SIMAP")]
		public SimapAuthMechanisms AuthMechanism {
			get {
				try {
					// The engine's int is cast straight to the enum. A value with no named member
					// still converts without error and reads as that number.
					return (SimapAuthMechanisms)obj.GetAuthMechanism();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// The enum's underlying int is passed to the engine unchanged, so the engine
					// validates the value, not this wrapper.
					obj.SetAuthMechanism((int)value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DefaultValue(false)]
		[Description("Determines whether to automatically decode message parts.")]
		[Browsable(true)]
		[Category("SIMAP")]
		public bool AutoDecodeParts {
			get {
				try {
					// Backed by the engine's parts-fetch flag, which the constructor seeds as
					// false to match the DefaultValue.
					return obj.GetFetchPartsEnabled();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetFetchPartsEnabled(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[Description("Can be used to send additional commands directly to the server.")]
		[DefaultValue("")]
		public string Command {
			get {
				try {
					// Reading always yields an empty string. Only the setter does work, passing
					// each assigned string to the engine's SendCommand.
					return "";
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// Each assignment sends immediately, so assigning the same string twice sends
					// it twice.
					obj.SendCommand(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("Shows whether the component is connected.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		[Category("SIMAP")]
		public bool Connected {
			get {
				try {
					// Reads the engine's connection state on each call.
					return obj.IsConnected();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// The assigned value goes to SetConnected. Unlike the Connect and Disconnect
					// methods, this setter does not pass through the license gate.
					obj.SetConnected(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The byte index of the position where the transfer should end.")]
		[DefaultValue(0L)]
		public long EndByte {
			get {
				try {
					// Backed by the engine's part limit, with StartByte below mapping to the part
					// offset.
					return obj.GetPartLimit();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetPartLimit(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(true)]
		[Description("The current status of the component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[ReadOnly(true)]
		[DefaultValue(true)]
		public bool Idle {
			get {
				try {
					// Read-only. Reports the engine's idle state on each read.
					return obj.IsIdle();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("The last reply from the server.")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(true)]
		[Category("SIMAP")]
		[ReadOnly(true)]
		public string LastReply {
			get {
				try {
					// Returns the engine's last stored reply string.
					return obj.GetLastReply();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Description("The path to a local file for downloading the message body.  If the file exists, it is overwritten (optional).")]
		[Browsable(true)]
		[DefaultValue("")]
		public string LocalFile {
			get {
				try {
					// Stored in the engine and seeded as an empty string by the constructor.
					return obj.GetLocalFile();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetLocalFile(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DefaultValue("")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		public string LocalHost {
			get {
				try {
					// Hidden from designer serialization, so a value set at design time is not
					// written to generated code.
					return obj.GetLocalHost();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetLocalHost(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DefaultValue("Inbox")]
		[Category("SIMAP")]
		[Browsable(true)]
		[Description("Name of the mailbox selected on the server.")]
		public string Mailbox {
			get {
				try {
					// Backed by the engine's mailbox name, seeded as "Inbox" by the constructor.
					return obj.GetMailboxName();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetMailboxName(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Defines flags in the selected mailbox.")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string MailboxFlags {
			get {
				try {
					// Read-only. The flags come from the engine's record of the selected mailbox.
					return obj.GetSelectedFlags();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}

		[Description("The port of the IMAP server (default is 143).")]
		[Category("SIMAP")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(143)]
		public int MailPort {
			get {
				try {
					// Not seeded by the constructor, so the start value comes from the engine.
					return obj.GetMailPort();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetMailPort(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(true)]
		[Description("The name or address of the mail server (IMAP server).")]
		[DefaultValue("")]
		public string MailServer {
			get {
				try {
					// Seeded as an empty string by the constructor. Nothing here checks the
					// format.
					return obj.GetMailServer();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetMailServer(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(false)]
		[Description("Provides the raw message content.")]
		[Category("SIMAP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte[] MessageB {
			get {
				try {
					// Returns the engine's message bytes. Message below reads the same storage as
					// text.
					return obj.GetMessageBytes();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// Cloning means later changes to the caller's array do not alter what the
					// engine holds. A null assignment passes null through.
					obj.SetMessageBytes((value == null) ? null : (byte[])value.Clone());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(false)]
		[Category("SIMAP")]
		[DefaultValue("")]
		[Description("Provides the raw message content.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string Message {
			get {
				try {
					// Decodes the engine's bytes with the engine's charset. MessageB and Message
					// share one store, so setting either changes what the other returns.
					return App.Exceptions.CertificateTextDecoder.ToText(obj.GetMessageBytes(), obj.GetCharset());
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// Encodes the text with the engine's current charset before storing it.
					// Changing the charset afterwards changes what MessageB returns for the same
					// text.
					obj.SetMessageBytes(App.Exceptions.CertificateTextDecoder.ToBytes(value, obj.GetCharset()));
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}
		/// <summary>
		/// Stores only the segment picked by offset and length. Unlike the other public methods, it
		/// skips the license gate.
		/// </summary>
		public void SetMessage(byte[] value, int offset, int length) {
			try {
				obj.SetMessageBytes(App.Exceptions.ByteSegments.SubArray(value, offset, length));
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[DefaultValue("")]
		[Description("The ContentEncoding of the selected message.")]
		[Browsable(false)]
		[ReadOnly(true)]
		public string MessageContentEncoding {
			get {
				try {
					// Read-only. Reflects the engine's current message.
					return obj.GetMessageContentEncoding();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("The ContentType of the message.")]
		[Category("SIMAP")]
		[Browsable(false)]
		[DefaultValue("")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string MessageContentType {
			get {
				try {
					// Read-only. Reflects the engine's current message.
					return obj.GetMessageContentType();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(true)]
		[DefaultValue(0)]
		[ReadOnly(true)]
		[Category("SIMAP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The total number of messages on the Mailbox .")]
		public int MessageCount {
			get {
				try {
					// Read-only count from the engine for the selected mailbox.
					return obj.GetMessageCount();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("The time the message was created.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[Browsable(false)]
		[DefaultValue("")]
		[ReadOnly(true)]
		public string MessageDate {
			get {
				try {
					// Backed by the engine's envelope date, not by MessageDeliveryTime's internal
					// date.
					return obj.GetEnvelopeDate();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[Description("The time the message was delivered to the mail server.")]
		[Browsable(false)]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string MessageDeliveryTime {
			get {
				try {
					// Backed by the engine's internal date, separate from the envelope date behind
					// MessageDate.
					return obj.GetInternalDate();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(true)]
		[Description("Whether or not the current message is encrypted.")]
		[Category("SIMAP")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		public bool MessageEncrypted {
			get {
				try {
					// Read-only flag reported by the engine for the current message.
					return obj.IsEncrypted();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(false)]
		[Description("Contains the flags of the current message.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string MessageFlags {
			get {
				try {
					// Unlike most Message* properties this one is writable, and an assigned string
					// goes straight to the engine's flag setter.
					return obj.GetMessageFlags();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetMessageFlags(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("The address of the author of the message.")]
		[Browsable(false)]
		[DefaultValue("")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		public string MessageFrom {
			get {
				try {
					// Read-only. Reflects the engine's current message.
					return obj.GetMessageFrom();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("String version of RFC822-encoded headers of the message.")]
		[DefaultValue("")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		public string MessageHeadersString {
			get {
				try {
					// Reading returns the engine's header text.
					return obj.GetHeaderText();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					// Assignment is passed to the engine's AddHeader, not to a matching setter, so
					// what the getter returns afterwards depends on that call.
					obj.AddHeader(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("The message identifier of the current message.")]
		[Browsable(false)]
		[Category("SIMAP")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ReadOnly(true)]
		public string MessageId {
			get {
				try {
					// Backed by the engine's message UID, separate from MessageNetId.
					return obj.GetMessageUid();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[Description("The unique message identifier of the message this one is in reply to.")]
		[ReadOnly(true)]
		[Browsable(false)]
		[DefaultValue("")]
		public string MessageInReplyTo {
			get {
				try {
					return obj.GetMessageInReplyTo();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[ReadOnly(true)]
		[Browsable(false)]
		[Description("The globally unique identifier of the message.")]
		[Category("SIMAP")]
		[DefaultValue("")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string MessageNetId {
			get {
				try {
					// Backed by a different engine value than MessageId.
					return obj.GetMessageNetId();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Description("Email address(s) where replies to the message should be sent.")]
		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		[Browsable(false)]
		public string MessageReplyTo {
			get {
				try {
					// Read-only. Reflects the engine's current message.
					return obj.GetMessageReplyTo();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[ReadOnly(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[Description("The address of the sender of the message.")]
		[DefaultValue("")]
		[Browsable(false)]
		public string MessageSender {
			get {
				try {
					// Read-only. Reflects the engine's current message.
					return obj.GetMessageSender();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(true)]
		[DefaultValue("")]
		[Description("The set of messages to operate on.")]
		[Category("SIMAP")]
		public string MessageSet {
			get {
				try {
					// Parameterless methods such as CopyToMailbox and DeleteFromMailbox take no
					// message list of their own, so engine state like this set matters to them.
					return obj.GetMessageSet();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetMessageSet(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("Whether or not the current message is signed.")]
		[ReadOnly(true)]
		[Category("SIMAP")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		public bool MessageSigned {
			get {
				try {
					// Read-only flag reported by the engine for the current message.
					return obj.IsSigned();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("The size of the selected message.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[Browsable(false)]
		[DefaultValue(0L)]
		[ReadOnly(true)]
		public long MessageSize {
			get {
				try {
					// Read-only. Returns a long, so sizes above int range are preserved.
					return obj.GetMessageSize();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("SIMAP")]
		[DefaultValue("")]
		[ReadOnly(true)]
		[Browsable(false)]
		[Description("The subject of the message.")]
		public string MessageSubject {
			get {
				try {
					// Read-only. Reflects the engine's current message.
					return obj.GetMessageSubject();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(false)]
		[Description("The body of the retrieved message.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string MessageText {
			get {
				try {
					// Backed by the engine's message body, which is separate from the raw bytes
					// behind MessageB.
					return obj.GetMessageBody();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetMessageBody(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DefaultValue(false)]
		[Description("Indicates whether or not the component should overwrite files during transfer.")]
		[Browsable(true)]
		[Category("SIMAP")]
		public bool Overwrite {
			get {
				try {
					// Seeded as false by the constructor to match its DefaultValue.
					return obj.GetOverwrite();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetOverwrite(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DefaultValue("")]
		[Description("The password used to authenticate to the MailServer .")]
		[Browsable(true)]
		[Category("SIMAP")]
		public string Password {
			get {
				try {
					// The engine keeps the password and the getter returns it as a plain string.
					// The constructor seeds an empty string.
					return obj.GetPassword();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetPassword(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[DefaultValue(false)]
		[Browsable(false)]
		[Description("When set to True, the message Seen flag is not changed during reading.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool PeekMode {
			get {
				try {
					// Hidden from designer serialization, so it must be set in code.
					return obj.GetPeekMode();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetPeekMode(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[ReadOnly(true)]
		[Browsable(true)]
		[DefaultValue(0)]
		[Category("SIMAP")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Number of new messages in the Mailbox .")]
		public int RecentMessageCount {
			get {
				try {
					// Read-only count from the engine.
					return obj.GetRecentCount();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(true)]
		[DefaultValue("SHA1")]
		[Description("Textual description of the signature hash algorithm.")]
		public string SigningAlgorithm {
			get {
				try {
					// Seeded as "SHA1" by the constructor. Any string is passed through to the
					// engine, which does the checking.
					return obj.GetSigningAlgorithm();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetSigningAlgorithm(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Description("Sorts criteria to use for message retrieval operations.")]
		[Category("SIMAP")]
		[Browsable(true)]
		[DefaultValue("")]
		public string SortCriteria {
			get {
				try {
					// Seeded as an empty string. The string goes to the engine unchanged.
					return obj.GetSortCriteria();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetSortCriteria(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(true)]
		[DefaultValue(SimapSSLStartModes.sslNone)]
		[Description("Determines how the component starts the SSL negotiation.")]
		public SimapSSLStartModes SSLStartMode {
			get {
				try {
					// Cast straight from the engine's int, so values without a named member still
					// convert.
					return (SimapSSLStartModes)obj.GetSslStartMode();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetSslStartMode((int)value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(false)]
		[Description("The byte index of the position where the transfer should start.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(0L)]
		public long StartByte {
			get {
				try {
					// Backed by the engine's part offset, pairing with EndByte's part limit.
					return obj.GetPartOffset();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetPartOffset(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[DefaultValue(60)]
		[Description("A timeout for the component.")]
		[Category("SIMAP")]
		[Browsable(true)]
		public int Timeout {
			get {
				try {
					// Reads come from GetTimeout while writes go to SetConnectionTimeout, the same
					// call the constructor uses to seed 60.
					return obj.GetTimeout();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetConnectionTimeout(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Description("If true, permanent message identifiers are used instead of the default temporary identifiers.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		public bool UIDMode {
			get {
				try {
					// Backed by the engine's UID flag, and hidden from designer serialization.
					return obj.GetUseUid();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetUseUid(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Category("SIMAP")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("The UIDValidity parameter sent from the server in response to SelectMailbox command.")]
		[ReadOnly(true)]
		[DefaultValue("")]
		public string UIDValidity {
			get {
				try {
					// Read-only string from the engine.
					return obj.GetUidValidity();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		[Browsable(true)]
		[Description("The user name used to authenticate to the MailServer .")]
		[DefaultValue("")]
		[Category("SIMAP")]
		public string User {
			get {
				try {
					// Seeded as an empty string by the constructor.
					return obj.GetUserName();
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
			set {
				try {
					obj.SetUserName(value);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
			}
		}


		/// <summary>
		/// Each public method starts with the same gate. While rtk_pass is false it validates rtk
		/// through LicenseKeyStore and only then sets the flag, so a throwing check leaves the flag
		/// false and the engine is never called. For example, after the LicenseManager branch with
		/// RuntimeLicense later set to a key, the first method call validates that key once and
		/// later calls skip the check.
		/// </summary>
		public void AddMessageFlags(string flags) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.AddMessageFlags(flags);
			}
			catch (App.Exceptions.EngineException x) {
				// Only EngineException is wrapped. Any other exception type from the engine
				// reaches the caller as it is.
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Takes no arguments, so what it appends comes from state already set on the engine
		/// through this component's properties.
		/// </summary>
		public void AppendToMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Append();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Passes through the license gate, then calls the engine's mailbox check.
		/// </summary>
		public void CheckMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.CheckMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's CloseMailbox after the gate.
		/// </summary>
		public void CloseMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.CloseMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The license gate runs before either branch, including the NodeID answer.
		/// </summary>
		public string Config(string configurationString) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			// The comparison is exact and case-sensitive, so "NodeID" is answered by ComponentInfo
			// without the engine, while "nodeid" goes to the engine's Config.
			if (configurationString == "NodeID") {
				return App.Exceptions.ComponentInfo.GetNodeId();
			}
			else
				try {
					return obj.Config(configurationString);
				}
				catch (App.Exceptions.EngineException x) {
					throw new ValroNixSimapException(x);
				}
		}

		/// <summary>
		/// The engine-level connect. Unlike setting Connected, this goes through the license gate.
		/// </summary>
		public void Connect() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Connect();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// No arguments, so the messages copied and the target depend on engine state set
		/// beforehand through properties.
		/// </summary>
		public void CopyToMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.CopyMessages();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Takes no name, so the mailbox created depends on engine state.
		/// </summary>
		public void CreateMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.CreateMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Decrypts the engine's current message. Certificate is the related property the engine
		/// holds for this.
		/// </summary>
		public void Decrypt() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Decrypt();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// A single engine call that does both steps, as opposed to calling Decrypt and
		/// VerifySignature separately.
		/// </summary>
		public void DecryptAndVerifySignature() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.DecryptAndVerifySignature();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to MarkDeleted. ExpungeMailbox is a separate engine call.
		/// </summary>
		public void DeleteFromMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.MarkDeleted();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// No arguments, so the mailbox removed depends on engine state.
		/// </summary>
		public void DeleteMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.DeleteMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Passes the user string to the engine's DeleteAcl unchanged.
		/// </summary>
		public void DeleteMailboxACL(string user) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.DeleteAcl(user);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's Logout, not to a separate disconnect call.
		/// </summary>
		public void Disconnect() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Logout();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Even this pass-through goes through the license gate first.
		/// </summary>
		public void DoEvents() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.DoEvents();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to ExamineMailbox, separate from SelectMailbox's Select call.
		/// </summary>
		public void ExamineMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.ExamineMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's ExpungeMailbox after the gate.
		/// </summary>
		public void ExpungeMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.ExpungeMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's FetchHeaders.
		/// </summary>
		public void FetchMessageHeaders() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.FetchHeaders();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's FetchMessageInfo. The MessageInfo and MessageParts properties
		/// read the engine's resulting lists afterwards.
		/// </summary>
		public void FetchMessageInfo() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.FetchMessageInfo();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The part identifier goes to the engine's Fetch unchanged.
		/// </summary>
		public void FetchMessagePart(string partId) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Fetch(partId);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The part identifier goes to FetchPartHeaders unchanged.
		/// </summary>
		public void FetchMessagePartHeaders(string partId) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.FetchPartHeaders(partId);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's FetchText.
		/// </summary>
		public void FetchMessageText() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.FetchText();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Returns nothing, so nothing the engine gathers is handed back by this call.
		/// </summary>
		public void GetMailboxACL() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.GetAcl();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Like every method here, it first passes the license gate, so a failing key check
		/// prevents the interrupt from reaching the engine.
		/// </summary>
		public void Interrupt() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Interrupt();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The MailboxList property reads the engine's entries afterwards.
		/// </summary>
		public void ListMailboxes() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.ListMailboxes();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's ListSubscribed.
		/// </summary>
		public void ListSubscribedMailboxes() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.ListSubscribed();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Returns the engine's result for the given string unchanged.
		/// </summary>
		public string LocalizeDate(string dateTime) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				return obj.LocalizeDate(dateTime);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// No arguments, so source messages and target depend on engine state.
		/// </summary>
		public void MoveToMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.MoveMessages();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's Noop after the gate.
		/// </summary>
		public void Noop() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Noop();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The new name goes to the engine unchanged. The current name comes from engine state.
		/// </summary>
		public void RenameMailbox(string newName) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.RenameMailbox(newName);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's ResetMessageFlags.
		/// </summary>
		public void ResetMessageFlags() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.ResetMessageFlags();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The criteria string goes to the engine's Search unchanged.
		/// </summary>
		public void SearchMailbox(string searchCriteria) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Search(searchCriteria);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's Select, which is separate from ExamineMailbox.
		/// </summary>
		public void SelectMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Select();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// User and rights strings go to the engine's SetAcl unchanged.
		/// </summary>
		public void SetMailboxACL(string user, string rights) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.SetAcl(user, rights);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// The stream is converted to MessageStreamAdapter before the engine sees it. A failing
		/// conversion throws something other than EngineException, which escapes unwrapped.
		/// </summary>
		public void SetMessageStream(System.IO.Stream messageStream) {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.SetMessageStream((App.Exceptions.MessageStreamAdapter)messageStream);
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's Subscribe.
		/// </summary>
		public void SubscribeMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.Subscribe();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's UnsetMessageFlags.
		/// </summary>
		public void UnsetMessageFlags() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.UnsetMessageFlags();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Forwards to the engine's UnsubscribeMailbox.
		/// </summary>
		public void UnsubscribeMailbox() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.UnsubscribeMailbox();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

		/// <summary>
		/// Checks the signature of the engine's current message. SignerCert and SignerCertChain are
		/// the related properties the engine holds.
		/// </summary>
		public void VerifySignature() {
			if (!rtk_pass) { App.Exceptions.LicenseKeyStore.Validate(31, typeof(Simap), rtk); rtk_pass = true; }
			try {
				obj.VerifySignature();
			}
			catch (App.Exceptions.EngineException x) {
				throw new ValroNixSimapException(x);
			}
		}

	}

}
