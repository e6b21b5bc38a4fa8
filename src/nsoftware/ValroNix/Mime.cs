using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using nsoftware.ValroNix;
using App.Exceptions;

namespace nsoftware.ValroNix {
	/// <summary>
	///   The Mime component will encode/decode MIME messages.
	/// </summary>
	[DefaultEvent("OnProgress")]
	[LicenseProvider(typeof(MimeExtraValues))]
	public class Mime : System.ComponentModel.Component, IMimeComponent  {


		private MimeEngine obj;
		private object syncObj;

		/// <summary>
		/// Always returns null, so GetHttpContext is null and the constructor never takes the
		/// runtime-context branch; it validates through the else branch instead.
		/// </summary>
		private static object GetHttpContextBase() {
			return null;
		}

		/// <summary>
		/// Any exception from GetHttpContextBase is treated the same as having no context.
		/// </summary>
		private static object GetHttpContext() {
			try {
				return GetHttpContextBase();
			} catch {
				return null;
			}
		}


		public Mime() : this(null, null) {
		}

		public Mime(string rtk) : this(null, rtk) {
		}

		public Mime(System.ComponentModel.IContainer container) : this(container, null) {
		}

		private string rtk = null;
		private bool rtk_pass = false;


		/// <summary>
		/// License checks run in a fixed order: an existing runtime license wins, then an explicit
		/// key, then LicenseManager.
		/// </summary>
		public Mime(System.ComponentModel.IContainer container, string rtk) {
			// The container holds this instance even if license validation below throws.
			if (container != null) container.Add(this);
			try {
				syncObj = new object();
				// syncObj is shared with the engine, and the Fire methods lock it while they wait
				// for a marshalled handler.
				obj = new MimeEngine(this, syncObj);
				// An EngineException from the constructor or these setters is swallowed. MyDispose
				// checks obj for null, so disposal still works if construction failed.
				obj.SetBoundary(""); obj.SetContentType(""); obj.SetContentTypeAttr(""); obj.SetHeaders("");
			} catch (EngineException) {
			}

			// With a runtime license present, rtk stays null and no other check runs.
			if (ClientContext.HasRuntimeLicense()) {
				rtk_pass = true;
				return;
			}
			// rtk_pass is set only if Validate returns rather than throws.
			if (rtk != null) {
				this.rtk = rtk;
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
				return;
			}
			if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
				// Locking typeof(LicenseManager) and calling LockContext stop other threads from
				// changing CurrentContext while it is swapped for a RuntimeLicenseContext.
				lock (typeof(LicenseManager)) {
					LicenseContext ctx = LicenseManager.CurrentContext;
					try {
						LicenseManager.CurrentContext = new RuntimeLicenseContext();
						LicenseManager.LockContext(licenseManagerLock);
						// A validation failure here is swallowed and lob stays null. The previous
						// context is always restored in finally.
						LicenseManager.Validate(typeof(Mime), this);
					} catch (System.Exception) {
					} finally {
						LicenseManager.UnlockContext(licenseManagerLock);
						LicenseManager.CurrentContext = ctx;
					}
				}
				return;
			} else {
				// LicenseManager.Validate may throw LicenseException here. The returned license is
				// held until MyDispose.
				lob = LicenseManager.Validate(typeof(Mime), this);
			}
		}

		/// <summary>
		/// The same instance must be passed to both LockContext and UnlockContext.
		/// </summary>
		private static readonly object licenseManagerLock = new object();

		/// <summary>
		/// lob is set to null after disposal, so a second Dispose does not dispose it again.
		/// </summary>
		private void MyDispose() {
			if (lob != null) {
				lob.Dispose();
				lob = null;
			}
			if (obj != null) obj.Dispose();
		}

		private System.ComponentModel.License lob;

		/// <summary>
		///   Runtime license key (derived automatically from the development license).
		/// </summary>
		[Description("Runtime license key (derived automatically from the development license).")]
		[DefaultValue("")]
		[Browsable(false)]
		[Category("MIME")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string RuntimeLicense {
			get {
				// A non-empty stored key is returned unchanged. Otherwise a key is looked up and
				// cached, and a failed lookup yields "".
				if (!(rtk == null || rtk.Length <= 0)) return rtk;
				try {
					int ec = default(int);
					rtk = LicenseKeyStore.b(28, typeof(Mime), ref ec);
				} catch (Exception) {
				}
				return (rtk == null) ? "" : rtk;
			}
			// Null or empty values are ignored. Only "-" clears the key, and the next get then
			// looks it up again.
			set {
				if (value != null && value.Length > 0)
					rtk = value;
				if (value == "-")
					rtk = null;
			}
		}

		/// <summary>
		/// MyDispose runs inside try so that base.Dispose still runs if disposing the license or
		/// the engine throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try { MyDispose(); }
			finally {
				base.Dispose(disposing);
			}
		}
		/// <summary>
		///   Information about the component. Click to visit the product web page.
		/// </summary>
		[Description("Information about the component. Click to visit the product web page.")]
		[Editor(typeof(AboutMimeTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("IP*Works! S/MIME V9 - www.componentvendor.example")]
		[ParenthesizePropertyName(true)]
		public string About {
			// The setter is empty, so assigning About, including from designer-serialized code,
			// has no effect.
			get { return "IP*Works! S/MIME V9 [Build 5962]"; }
			set { }
		}



		#region Event Declarations

		public delegate void OnErrorHandler(object sender, MimeErrorEventArgs e);
		/// <summary>
		///   Information about errors during data delivery.
		/// </summary>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;

		public delegate void OnHeaderHandler(object sender, MimeHeaderEventArgs e);
		/// <summary>
		///   Fired every time a header is parsed.
		/// </summary>
		[Description("Fired every time a header is parsed.")]
		public event OnHeaderHandler OnHeader;

		public delegate void OnProgressHandler(object sender, MimeProgressEventArgs e);
		/// <summary>
		///   Shows the progress of decoding/encoding the input data.
		/// </summary>
		[Description("Shows the progress of decoding/encoding the input data.")]
		public event OnProgressHandler OnProgress;
		#endregion

		/// <summary>
		///   If set to a valid Control, all event calls are synchronized through it.
		/// </summary>
		[Browsable(true)]
		[Description("If set to a valid Control, all event calls are synchronized through it.")]
		[DefaultValue(null)]
		public System.Windows.Forms.Control InvokeThrough {
			// Events are marshalled only when invoker is non-null and InvokeRequired is true.
			get { return invoker; }
			set { invoker = value; }
		}
		
		/// <summary>
		///   Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Browsable(false)]
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SyncRoot {
		  // The lock object is held by the engine, not by this wrapper.
		  get { return obj.GetSyncRoot(); }
		  set { obj.SetSyncRoot(value); }
		}

		/// <summary>
		///   This method is used internally to raise errors.
		/// </summary>
		///	  <param name="errorCode">This parameter is the error code returned by the component.</param>
		///	  <param name="description">This parameter is the error description corresponding to the code.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			// Nothing happens without subscribers. Charset is copied so that the args can decode
			// text with the engine's current charset.
			if (OnError != null) {
				MimeErrorEventArgs oe = new MimeErrorEventArgs();
				oe.Charset = obj.GetCharset();
				oe._ErrorCode = errorCode; oe._Description = description; 
				try {
					// Off the invoker's thread, the handler runs there via BeginInvoke while this
					// thread holds syncObj and polls every 10 ms. EndInvoke then rethrows any
					// handler exception here.
					if ((invoker != null) && invoker.InvokeRequired) {
						lock(syncObj) {
							System.IAsyncResult asyncResult = invoker.BeginInvoke(OnError, new object[]{this, oe});
							while (!asyncResult.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
							invoker.EndInvoke(asyncResult);
						}
					} else {
						OnError(this, oe);
					}
				} catch (Exception _ex) {
				// A handler exception is wrapped with code -1 and reported to the engine, not
				// rethrown. OnError is not raised again, since that would re-enter the failing
				// handler.
				EngineException _ex2 = new EngineException(_ex, -1, "External application error: " + _ex.Message);
					obj.ReportException(_ex2);
					
				}

			}
		}
		
		/// <summary>
		///   This method is used internally to raise the OnHeader event.
		/// </summary>
		///	  <param name="partIndex">This parameter indicates the part in which the header was found.</param>
		///	  <param name="field">This parameter is the header field.</param>
		///	  <param name="value">This parameter is the value of the header field.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireHeader(int partIndex, string field, byte[] value) {
			// value is passed through without copying, so a handler that modifies ValueB changes
			// the caller's array.
			if (OnHeader != null) {
				MimeHeaderEventArgs oe = new MimeHeaderEventArgs();
				oe.Charset = obj.GetCharset();
				oe._PartIndex = partIndex; oe._Field = field; oe._ValueB = value; 
				try {
					if ((invoker != null) && invoker.InvokeRequired) {
						lock(syncObj) {
							System.IAsyncResult asyncResult = invoker.BeginInvoke(OnHeader, new object[]{this, oe});
							while (!asyncResult.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
							invoker.EndInvoke(asyncResult);
						}
					} else {
						OnHeader(this, oe);
					}
				} catch (Exception _ex) {
				EngineException _ex2 = new EngineException(_ex, -1, "External application error: " + _ex.Message);
					// A failing OnHeader handler is reported to OnError directly on this thread,
					// bypassing invoker, and those error args have no Charset.
					if (OnError != null) {
						MimeErrorEventArgs e = new MimeErrorEventArgs();
						e._ErrorCode = _ex2.GetCode();
						e._Description = _ex2.GetDescription();
						OnError(this, e);
					}
					obj.ReportException(_ex2);
					
				}

			}
		}
		
		/// <summary>
		///   This method is used internally to raise the OnProgress event.
		/// </summary>
		///	  <param name="percentDone">This parameter shows the percent completion of the encoding/decoding.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireProgress(int percentDone) {
			if (OnProgress != null) {
				MimeProgressEventArgs oe = new MimeProgressEventArgs();
				oe.Charset = obj.GetCharset();
				oe._PercentDone = percentDone; 
				try {
					if ((invoker != null) && invoker.InvokeRequired) {
						lock(syncObj) {
							System.IAsyncResult asyncResult = invoker.BeginInvoke(OnProgress, new object[]{this, oe});
							while (!asyncResult.IsCompleted) { ThreadWaiter.Wait(syncObj, 10); }
							invoker.EndInvoke(asyncResult);
						}
					} else {
						OnProgress(this, oe);
					}
				} catch (Exception _ex) {
				EngineException _ex2 = new EngineException(_ex, -1, "External application error: " + _ex.Message);
					// A failing OnProgress handler is reported the same way as in FireHeader:
					// straight to OnError, then to the engine.
					if (OnError != null) {
						MimeErrorEventArgs e = new MimeErrorEventArgs();
						e._ErrorCode = _ex2.GetCode();
						e._Description = _ex2.GetDescription();
						OnError(this, e);
					}
					obj.ReportException(_ex2);
					
				}

			}
		}

		#region Properties

		/// <summary>
		/// The headers of the MIME message.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("MIME")]
		[Browsable(true)]
		[Description("The headers of the MIME message.")]
		public HeaderList MessageHeaders {
			get {
				try {
					// Each get wraps the engine's current headers in a new HeaderList. Errors
					// surface as ValroNixException rather than ValroNixMimeException.
					return new HeaderList(obj.GetHeaders(), false);
				}
				catch (EngineException _ex) {
					throw new ValroNixException(_ex);
				}
			}
		}

		/// <summary>
		/// Contains information about all parts of a MIME message.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Category("MIME")]
		[Browsable(true)]
		[Description("Contains information about all parts of a MIME message.")]
		public MIMEPartList Parts {
			get {
				try {
					return new MIMEPartList(obj.GetParts(), false);
				}
				catch (EngineException _ex) {
					throw new ValroNixException(_ex);
				}
			}
		}

		/// <summary>
		/// The boundary separating the MIME parts. Maximum length of 80 bytes.
		/// </summary>
		[DefaultValue("")]
		[Description("The boundary separating the MIME parts. Maximum length of 80 bytes.")]
		[Browsable(true)]
		[Category("MIME")]
		public string Boundary {
			get {
		 		
				try { return obj.GetBoundary();
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
			set {
			
				try { obj.SetBoundary(value);
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
		}
		
		/// <summary>
		/// The value of the content-type header of the message which was encoded/decoded.
		/// </summary>
		[Category("MIME")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The value of the content-type header of the message which was encoded/decoded.")]
		public string ContentType {
			get {
		 		
				try { return obj.GetContentType();
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
			set {
			
				try { obj.SetContentType(value);
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
		}
		
		/// <summary>
		/// The attributes for content-type header of the message which was encoded/decoded.
		/// </summary>
		[Category("MIME")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("The attributes for content-type header of the message which was encoded/decoded.")]
		public string ContentTypeAttr {
			get {
		 		
				try { return obj.GetContentTypeAttr();
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
			set {
			
				try { obj.SetContentTypeAttr(value);
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
		}
		
		/// <summary>
		/// Contains the encoded message text or a path to a file which contains the encoded message text.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("MIME")]
		[Browsable(false)]
		[Description("Contains the encoded message text or a path to a file which contains the encoded message text.")]
		public byte[] MessageB {
			get {
		 		
				try { return obj.GetMessage();
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
			set {
			
				// The array is cloned so that later changes by the caller do not reach the engine.
				// Null passes through unchanged.
				try { obj.SetMessage(value != null ? (byte[])(value.Clone()) : null);
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
		}
		
		/// <summary>
		/// Contains the encoded message text or a path to a file which contains the encoded message text.
		/// </summary>
		[DefaultValue("")]
		[Description("Contains the encoded message text or a path to a file which contains the encoded message text.")]
		[Category("MIME")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string Message {
			get {
		 		
				// Text is decoded with obj.GetCharset() at each call, so the result follows the
				// engine's charset at that moment.
				try { return CertificateTextDecoder.ToText(obj.GetMessage(), obj.GetCharset());
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
			set {
			
				// The bytes are freshly encoded, so no clone is needed, unlike MessageB.
				try { obj.SetMessage(CertificateTextDecoder.ToBytes(value, obj.GetCharset()));
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
		}
		
		/// <summary>
		/// Only bytes [offset, offset + length) are passed; for example, offset 4 and length 10
		/// sends bytes 4 through 13.
		/// </summary>
		public void SetMessage(byte[] value, int offset, int length) {
			try {
				obj.SetMessage(ByteSegments.SubArray(value, offset, length));
			} catch (EngineException e) {
				throw new ValroNixMimeException(e);
			}
		}


		/// <summary>
		/// String version of the MIME message headers.
		/// </summary>
		[Category("MIME")]
		[Browsable(true)]
		[DefaultValue("")]
		[Description("String version of the MIME message headers.")]
		public string MessageHeadersString {
			get {
		 		
				try { return obj.GetHeaderText();
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
			set {
			
				try { obj.SetHeaders(value);
				} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
				}
			}
		}
		
		#endregion //Properties

		#region Methods
		
		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		/// <param name="configurationString">The configuration setting to set or retrieve.</param>
		public string Config(string configurationString) {
			// If construction did not validate, the first call validates rtk, which may be null.
			// Once that succeeds, later calls skip the check. Every public method follows the same
			// rule.
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			// "NodeID" is answered locally and never reaches the engine.
			if (configurationString == "NodeID")
				return ComponentInfo.GetNodeId();
			try { return obj.Config(configurationString);
			} catch (EngineException _ex) {
			throw new ValroNixMimeException(_ex);
			}
		}
				
		/// <summary>
		///   Decodes the data in a file.
		/// </summary>
		public void DecodeFromFile() {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			try { obj.DecodeFromFile();
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}

		/// <summary>
		///   Decodes the data in a stream.
		/// </summary>
		///		<param name="inputStream">The stream you wish to decode.</param>
		public void DecodeFromStream(System.IO.Stream inputStream) {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			// The Stream is cast to MessageStreamAdapter. Any other Stream type throws
			// InvalidCastException, which is not wrapped in ValroNixMimeException.
			try { obj.DecodeFromStream((MessageStreamAdapter)inputStream);
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}

		/// <summary>
		///   Decodes the data in the Message.
		/// </summary>
		public void DecodeFromString() {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			try { obj.DecodeFromString();
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}

		/// <summary>
		///   Encodes the data into a file.
		/// </summary>
		public void EncodeToFile() {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			try { obj.EncodeToFile();
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}

		/// <summary>
		///   Encodes the data into a stream.
		/// </summary>
		///		<param name="outputStream">The stream the message will be encoded to.</param>
		public void EncodeToStream(System.IO.Stream outputStream) {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			// The same cast rule as DecodeFromStream applies to outputStream.
			try { obj.EncodeTo((MessageStreamAdapter)outputStream);
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}

		/// <summary>
		///   Encodes the data as the Message.
		/// </summary>
		public void EncodeToString() {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			try { obj.EncodeToString();
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}

		/// <summary>
		///   Releases all previously set properties including headers, body and all other properties. 
		/// </summary>
		public void ResetData() {
			if (!rtk_pass) {
				LicenseKeyStore.Validate(28, typeof(Mime), rtk);
				rtk_pass = true;
			}
			// Only engine state is reset; rtk and rtk_pass are left as they are.
			try { obj.Reset();
			} catch (EngineException _ex) {
				throw new ValroNixMimeException(_ex);
			}
		}
		#endregion //Methods

		private Control invoker = null;

	}

	/// <summary>
	/// This is the provider named by LicenseProviderAttribute on Mime. At runtime, a saved key
	/// becomes both the license and the component's RuntimeLicense.
	/// </summary>
	internal sealed class MimeExtraValues : System.ComponentModel.LicenseProvider {
		public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, System.Type type, object instance, bool allowExceptions) {
			int icount = 0;
			ByteLicense licence = null;
			// A null context yields a null license.
			if (null == context) return null;
			if (context.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
				string key = null;
				try {
					// A SecurityException or UriFormatException while reading the saved key is
					// treated as no key.
					key = context.GetSavedLicenseKey(type, null);
				} catch (System.Security.SecurityException) {
				} catch (UriFormatException) {
				}
				if (key != null) {
					// The key is encoded with the system default encoding plus a trailing NUL; for
					// example, "AB" becomes 3 bytes.
					licence = new ByteLicense(System.Text.Encoding.Default.GetBytes(key + "\0"));
					// instance must be a Mime, or the cast throws InvalidCastException.
					Mime comp = (Mime) instance;
					comp.RuntimeLicense = key;
				}
				if (licence != null) {
					return licence;
				}
			}
			// This is reached at design time or when no key was saved. A key found here is saved
			// into the context for runtime use.
			if (licence == null) {
				string s = null;
				try {
				s = LicenseKeyStore.b(28, type, ref icount);
				} catch (Exception) {
				}
				if (s != null) {
					context.SetSavedLicenseKey(type, s);
				}
			}
			// Every path past the null-context check returns a license object instead of throwing.
			return new ByteLicense(null);
		}
	}

	[ComVisible(false)]
	public class AboutMimeTypeEditor : BaseTypeEditor {
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value) {
			// 28 is the same id that Mime passes to LicenseKeyStore throughout.
			return ShowAbout(28, context, provider, value);
		}
	}
}
