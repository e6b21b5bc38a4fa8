/*
 * Wraps a SecureMailer engine as a Windows Forms component that signs, encrypts, decrypts and
 * verifies S/MIME messages. The constructor builds the engine with default options and then runs a
 * license check. After that, properties pass reads and writes to the engine, and each operation
 * method calls one engine method. Engine failures on most public members are rethrown as
 * ValroNixSmimeException, or ValroNixException for the list-valued properties. The engine calls
 * back into the Fire methods, which raise the three events, on the InvokeThrough control's thread
 * when marshalling is required. The sync object made in the constructor is shared with the engine
 * and held while waiting for a marshalled event.
 */
using System;
using System.Runtime;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.IO;
using App.Exceptions;

namespace nsoftware.ValroNix {
  [Serializable]
  public class ValroNixSmimeException : ValroNixException {
    public ValroNixSmimeException() : base() { }
    public ValroNixSmimeException(string msg) : base(msg) { }
    public ValroNixSmimeException(string msg, Exception e) : base(msg, e) { }
    /// <summary>
    /// Serialization constructor that the [Serializable] contract needs so a serialized instance
    /// can be rebuilt; it only forwards to the base class.
    /// </summary>
    protected ValroNixSmimeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

    /// <summary>
    /// Demands serialization-formatter permission from callers and adds no fields of its own, so
    /// the serialized data is whatever the base class writes.
    /// </summary>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
      base.GetObjectData(info, context);
    }
    /// <summary>
    /// Used by the component to turn an internal EngineException into the public exception type
    /// without losing its data.
    /// </summary>
    internal ValroNixSmimeException(EngineException e) : base(e) { }
  }

  /// <summary>
  /// Read-only public getters over internal fields that FireError fills. Charset receives the
  /// engine's charset, but the OnError arguments built inside the other Fire methods' catch blocks
  /// leave it null.
  /// </summary>
  public class SmimeErrorEventArgs : System.EventArgs { internal string Charset = null;
    public int ErrorCode {get {return _ErrorCode;} } internal int _ErrorCode = 0;
    public string Description {get {return _Description;} } internal string _Description = null;
    public SmimeErrorEventArgs() : base() {}
  }
  /// <summary>
  /// Filled by FireRecipientInfo from the values the engine reports for each recipient.
  /// </summary>
  public class SmimeRecipientInfoEventArgs : System.EventArgs { internal string Charset = null;
    public string Issuer {get {return _Issuer;} } internal string _Issuer = null;
    public string SerialNumber {get {return _SerialNumber;} } internal string _SerialNumber = null;
    public string EncryptionAlgorithm {get {return _EncryptionAlgorithm;} } internal string _EncryptionAlgorithm = null;
    public SmimeRecipientInfoEventArgs() : base() {}
  }
  /// <summary>
  /// Filled by FireSignerCertInfo with the issuer and serial number reported during verification.
  /// </summary>
  public class SmimeSignerCertInfoEventArgs : System.EventArgs { internal string Charset = null;
    public string Issuer {get {return _Issuer;} } internal string _Issuer = null;
    public string SerialNumber {get {return _SerialNumber;} } internal string _SerialNumber = null;
    public SmimeSignerCertInfoEventArgs() : base() {}
  }

  /// <summary>
  /// The LicenseProvider attribute names the provider type that LicenseManager.Validate consults in
  /// the constructor's last two license branches.
  /// </summary>
  [DefaultEvent("OnSignerCertInfo")]
  [System.ComponentModel.LicenseProvider(typeof(SmimeExtraValues))]
  public class Smime: System.ComponentModel.Component, ISmimeComponent {
    /// <summary>
    /// Created once in the constructor and disposed in MyDispose. Nearly every property and method
    /// forwards to it.
    /// </summary>
    private SecureMailer obj;
    /// <summary>
    /// Shared with the engine at construction and locked by the Fire methods while a marshalled
    /// event is pending.
    /// </summary>
    private object syncObj;
    /// <summary>
    /// Runtime key. Null means none is known. It is set by the constructor, the RuntimeLicense
    /// setter or the license provider, and passed to LicenseKeyStore.Validate by the operation
    /// methods.
    /// </summary>
    private string rtk;
    /// <summary>
    /// License returned by LicenseManager.Validate in the constructor's default branch, kept so
    /// Dispose can release it.
    /// </summary>
    private System.ComponentModel.License lob = null;

    /// <summary>
    /// Token for LicenseManager.LockContext/UnlockContext. The same object must be passed to both
    /// calls, or unlocking fails.
    /// </summary>
    private static readonly object licenseManagerLock = new object();

    /// <summary>
    /// Returns null here. GetHttpContext wraps it so that any exception also yields null.
    /// </summary>
    static private object GetHttpContextBase() {
      return null;
    }

    static private object GetHttpContext() {
      try {
        return GetHttpContextBase();
      } catch {
        return null;
      }
    }

    /// <summary>
    /// Becomes true once a license check succeeds. Each operation method checks it first and, while
    /// it is false, validates rtk before doing any work.
    /// </summary>
    private bool rtk_pass = false;

    public Smime() : this(null, null) {}
    public Smime(string rtk) : this(null, rtk) {}
    public Smime(System.ComponentModel.IContainer container) : this(container, null) {}
    /// <summary>
    /// Runs in a set order: register with the container, build and configure the engine, then pick
    /// exactly one license path. A failure while configuring the engine is swallowed, so
    /// construction continues into the license check.
    /// </summary>
    public Smime(System.ComponentModel.IContainer container, string rtk) {
      if (container != null)
        container.Add(this);
      
      try {
      
        syncObj = new object();
        obj = new SecureMailer(this, syncObj);
        
        
        // These defaults match the DefaultValue attributes on DetachedSignature (true),
        // EncryptingAlgorithm ("3DES"), IncludeCertificate (true), IncludeChain (false) and
        // SigningAlgorithm ("SHA1"). The designer skips serializing any value that equals its
        // attribute, so the defaults and the attributes must change together.
        obj.SetDetachedSignature(true);
        obj.SetAlgorithm("3DES");
        obj.SetIncludeCertificate(true);
        obj.SetIncludeChain(false);
        // Parsing an empty header text starts the engine with no headers, which matches
        // MessageHeadersString's DefaultValue of "".
        obj.ParseHeaders("");
        obj.SetDigestAlgorithm("SHA1");
        obj.SetCharset("iso-8859-1");

      } catch (EngineException) {}
      
      // First path: a runtime license already held by the client context passes without further
      // checks.
      if (ClientContext.HasRuntimeLicense()) {
        rtk_pass = true;
      }
      else if (rtk != null) { // if rtk key is provided, then use that
        this.rtk = rtk;
        // If Validate throws, the exception leaves the constructor and the component is not
        // created.
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }
      else if (GetHttpContext() != null && System.ComponentModel.LicenseManager.CurrentContext.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime) {
        // Swaps the process-wide LicenseManager context for a RuntimeLicenseContext, locks it and
        // validates. Failures are swallowed, and the finally block always unlocks and restores the
        // previous context, so other components keep working. rtk_pass is not set here, so the
        // first operation still validates rtk.
        lock(typeof(System.ComponentModel.LicenseManager)) {
          System.ComponentModel.LicenseContext context = System.ComponentModel.LicenseManager.CurrentContext;
          try {
            System.ComponentModel.LicenseManager.CurrentContext = new RuntimeLicenseContext();
            System.ComponentModel.LicenseManager.LockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.Validate(typeof(Smime), this);
          }
          catch (Exception) {}
          finally {
            System.ComponentModel.LicenseManager.UnlockContext(licenseManagerLock);
            System.ComponentModel.LicenseManager.CurrentContext = context;
          }
        }
      }
      else
        lob = System.ComponentModel.LicenseManager.Validate(typeof(Smime), this);
      
    }
    
    /// <summary>
    /// Disposes the license first, then the engine. lob is set to null so a second dispose skips
    /// it. obj is not set to null.
    /// </summary>
    private void MyDispose() {
      if (lob != null) {lob.Dispose(); lob = null;}
      
      if (obj != null) obj.Dispose();
      
    }
    
    [Category("SMIME")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [DefaultValue("")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public string RuntimeLicense {
      // A cached non-empty key is returned as is. Otherwise the key is fetched from
      // LicenseKeyStore and cached, and a failure there is ignored. The getter returns "" rather
      // than null when no key is found.
      get {
        if (rtk != null && rtk.Length > 0) return rtk;
        
        try {
          int c = 0;
          rtk = LicenseKeyStore.b(79, typeof(Smime), ref c);
        } catch (Exception) {}
        
        return rtk == null ? "" : rtk;
      }
      // A null or empty value leaves rtk unchanged. The single value "-" first stores "-" and then
      // clears rtk to null, which forces the getter to look up the key again.
      set {
        if (value != null && value.Length > 0) rtk = value;
        if (value == "-") rtk = null;
      }
    }

    /// <summary>
    /// The finally block makes sure base.Dispose runs even if releasing the license or the engine
    /// throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {MyDispose();} // free unmanaged objects
      finally {base.Dispose(disposing);} // call superclass
    }

#region Properties

    /// <summary>
    /// Information about the component. Click to visit the product web page.
    /// </summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("IP*Works! S/MIME V9 - www.componentvendor.example")]
    [ParenthesizePropertyName(true)]
    [Editor(typeof(AboutSmimeTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public string About {
      // Constant text for the designer's About entry. The empty setter lets property grids treat
      // it as editable without any effect.
      get { return "IP*Works! S/MIME V9 [Build 5962]" ;}
      set {}
    }


#endregion

#region Events

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;
    public delegate void OnErrorHandler(object sender, SmimeErrorEventArgs e);
    [Description("Fired for each recipient certificate of the encrypted message.")]
    public event OnRecipientInfoHandler OnRecipientInfo;
    public delegate void OnRecipientInfoHandler(object sender, SmimeRecipientInfoEventArgs e);
    [Description("Fired during verification of the signed message.")]
    public event OnSignerCertInfoHandler OnSignerCertInfo;
    public delegate void OnSignerCertInfoHandler(object sender, SmimeSignerCertInfoEventArgs e);
#endregion

#region Design

    /// <summary>
    /// When set, event handlers run on this control's UI thread whenever the engine raises them
    /// from another thread.
    /// </summary>
    private System.Windows.Forms.Control invoker = null;

    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    [DefaultValue(null)]
    public Control InvokeThrough {
      get {return invoker;}
      set {invoker = value;}
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        SmimeErrorEventArgs e = new SmimeErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;
        try {
          // Marshals only when the control reports a different thread. Otherwise the handler runs
          // directly on the engine's calling thread.
          if (invoker != null && invoker.InvokeRequired) {
            lock(syncObj) {
              // BeginInvoke is polled every 10 ms on syncObj while syncObj is held. EndInvoke then
              // rethrows any exception from the handler, and the catch below handles it.
              System.IAsyncResult r = invoker.BeginInvoke(OnError, new object[]{this, e});
              while (!r.IsCompleted) ThreadWaiter.Wait(syncObj, 10);
              invoker.EndInvoke(r);
            }
          }
          else
            OnError(this, e);
        } catch (Exception ex) {
          EngineException ee = new EngineException(ex, -1, "External application error: " + ex.Message);
          obj.ReportException(ee);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireRecipientInfo(string issuer, string serialNumber, string encryptionAlgorithm) {
      // Same marshalling as FireError. If a handler throws, OnError is raised directly on the
      // current thread, not through the invoker, with the wrapped code and description, and the
      // wrapped exception is then reported to the engine.
      if (OnRecipientInfo != null) {
        SmimeRecipientInfoEventArgs e = new SmimeRecipientInfoEventArgs();
        e.Charset = obj.GetCharset();
        e._Issuer = issuer;
        e._SerialNumber = serialNumber;
        e._EncryptionAlgorithm = encryptionAlgorithm;
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock(syncObj) {
              System.IAsyncResult r = invoker.BeginInvoke(OnRecipientInfo, new object[]{this, e});
              while (!r.IsCompleted) ThreadWaiter.Wait(syncObj, 10);
              invoker.EndInvoke(r);
            }
          }
          else
            OnRecipientInfo(this, e);
        } catch (Exception ex) {
          EngineException ee = new EngineException(ex, -1, "External application error: " + ex.Message);
          // An exception thrown by an OnError handler here is not caught, so it leaves this method
          // before ReportException runs.
          if (OnError != null) {
            SmimeErrorEventArgs ce = new SmimeErrorEventArgs();
            ce._ErrorCode = ee.GetCode();
            ce._Description = ee.GetDescription();
            OnError(this, ce);
          }
          obj.ReportException(ee);
        }
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSignerCertInfo(string issuer, string serialNumber) {
      // Mirrors FireRecipientInfo, with the issuer and serial number of the signer certificate as
      // the payload.
      if (OnSignerCertInfo != null) {
        SmimeSignerCertInfoEventArgs e = new SmimeSignerCertInfoEventArgs();
        e.Charset = obj.GetCharset();
        e._Issuer = issuer;
        e._SerialNumber = serialNumber;
        try {
          if (invoker != null && invoker.InvokeRequired) {
            lock(syncObj) {
              System.IAsyncResult r = invoker.BeginInvoke(OnSignerCertInfo, new object[]{this, e});
              while (!r.IsCompleted) ThreadWaiter.Wait(syncObj, 10);
              invoker.EndInvoke(r);
            }
          }
          else
            OnSignerCertInfo(this, e);
        } catch (Exception ex) {
          EngineException ee = new EngineException(ex, -1, "External application error: " + ex.Message);
          if (OnError != null) {
            SmimeErrorEventArgs ce = new SmimeErrorEventArgs();
            ce._ErrorCode = ee.GetCode();
            ce._Description = ee.GetDescription();
            OnError(this, ce);
          }
          obj.ReportException(ee);
        }
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      // Forwards to the engine without translating exceptions, unlike the other properties.
      get {return obj.GetSyncRoot();}
      set {obj.SetSyncRoot(value);}
    }
#endregion
        
    /// <summary>
    /// The current selected certificate.
    /// </summary>
    [Description("The current selected certificate.")]
    [Category("SMIME")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public nsoftware.ValroNix.Certificate Certificate {
      // Wraps the engine's signing-certificate handle in a new Certificate object on every read,
      // and returns null when none is set. Setting null clears the engine's certificate.
      get {
        try {
          CertificateHandle oCert;
          oCert = obj.GetSigningCertificate();
          return oCert != null ? new nsoftware.ValroNix.Certificate(oCert) : null;
        }
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        
        try {obj.SetSigningCertificate(value != null ? value.Unwrap() : null);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeCertificate() {
      return this.Certificate != null;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("SMIME")]
    [Browsable(false)]
    [Description("Collection of headers from the SMIME message.")]
    public HeaderList MessageHeaders {
      // Builds a new HeaderList over the engine's headers on each read, so it should be fetched
      // again after a message operation.
      get {
        try {return new HeaderList(obj.GetHeaders(), false);}
        catch(EngineException e) { throw new ValroNixException(e);}
      }
    }

    /// <summary>
    /// The collection of recipient certificates of the message.
    /// </summary>
    [Description("The collection of recipient certificates of the message.")]
    [Category("SMIME")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    public nsoftware.ValroNix.CertificateList RecipientCerts {
      get {
        // Each read wraps the engine's current recipient list. AddRecipientCert adds to that list
        // and Reset is the call meant to clear state.
        try {return new CertificateList(obj.GetRecipients(), false);}
        catch(EngineException e) { throw new ValroNixException(e);}
      }
    }

    /// <summary>
    /// Contains the certificate of the message signer.
    /// </summary>
    [Description("Contains the certificate of the message signer.")]
    [Category("SMIME")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Editor(typeof(CertificateUITypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public nsoftware.ValroNix.Certificate SignerCert {
      // Reads the signer certificate handle from the engine. A verify or decrypt run fills it from
      // the message, or a caller sets it.
      get {
        try {
          CertificateHandle oCert;
          oCert = obj.GetSignerCertificate();
          return oCert != null ? new nsoftware.ValroNix.Certificate(oCert) : null;
        }
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        
        try {obj.SetSignerCertificate(value != null ? value.Unwrap() : null);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    private bool ShouldSerializeSignerCert() {
      // The SignerCert property is serialized by the designer only when it is non-null.
      return SignerCert != null;
    }

    /// <summary>
    /// The certificate chain of the signing certificate.
    /// </summary>
    [Description("The certificate chain of the signing certificate.")]
    [Category("SMIME")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    public nsoftware.ValroNix.CertificateList SignerCertChain {
      get {
        // Wraps the engine's verified certificates. It is filled only after a verification run.
        try {return new CertificateList(obj.GetVerifiedCertificates(), true);}
        catch(EngineException e) { throw new ValroNixException(e);}
      }
    }

    /// <summary>
    /// Specifies whether to include a detached signature when signing a message.
    /// </summary>
    [Description("Specifies whether to include a detached signature when signing a message.")]
    [DefaultValue(true)]
    [Category("SMIME")]
    [Browsable(true)]
    public bool DetachedSignature {
      get {
        try {return obj.IsDetachedSignature();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetDetachedSignature(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Textual description of the encrypting algorithm.
    /// </summary>
    [Description("Textual description of the encrypting algorithm.")]
    [DefaultValue("3DES")]
    [Category("SMIME")]
    [Browsable(true)]
    public string EncryptingAlgorithm {
      get {
        try {return obj.GetAlgorithm();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetAlgorithm(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Specifies whether to include the signer's certificate with the signed message.
    /// </summary>
    [Description("Specifies whether to include the signer's certificate with the signed message.")]
    [DefaultValue(true)]
    [Category("SMIME")]
    [Browsable(true)]
    public bool IncludeCertificate {
      get {
        try {return obj.GetIncludeCertificate();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetIncludeCertificate(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Specifies whether to include the signer's certificate chain with the signed message.
    /// </summary>
    [Description("Specifies whether to include the signer's certificate chain with the signed message.")]
    [DefaultValue(false)]
    [Category("SMIME")]
    [Browsable(true)]
    public bool IncludeChain {
      get {
        try {return obj.GetIncludeChain();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetIncludeChain(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// The headers of the MIME entity inside the encrypted or signed message.
    /// </summary>
    [Description("The headers of the MIME entity inside the encrypted or signed message.")]
    [DefaultValue("")]
    [Category("SMIME")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string InternalHeaders {
      get {
        try {return obj.GetContentHeader();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetContentHeader(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// The fully encoded or decoded S/MIME message.
    /// </summary>
    [Description("The fully encoded or decoded S/MIME message.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("SMIME")]
    [Browsable(false)]
    public byte[] MessageB {
      get {
        try {return obj.GetMessage();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        // Clones the caller's array before handing it over, so later changes to the caller's
        // buffer do not reach the engine.
        try {obj.SetMessage((value != null ? (byte[])value.Clone() : null));}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// The fully encoded or decoded S/MIME message.
    /// </summary>
    [Description("The fully encoded or decoded S/MIME message.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("SMIME")]
    [Browsable(false)]
    public string Message {
      get {
        // Converts between bytes and text with the engine's current charset, iso-8859-1 by
        // default, so text and byte access to the same message agree only under that charset.
        try {return CertificateTextDecoder.ToText(obj.GetMessage(), obj.GetCharset());}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetMessage(CertificateTextDecoder.ToBytes(value, obj.GetCharset()));}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Hands the engine the slice from offset with the given length, for callers whose message sits
    /// inside a larger buffer.
    /// </summary>
    public void SetMessage(byte[] value, int offset, int length) {
        try {obj.SetMessage(ByteSegments.SubArray(value, offset, length));}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }

    /// <summary>
    /// Whether or not the current message is encrypted.
    /// </summary>
    [Description("Whether or not the current message is encrypted.")]
    [DefaultValue(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("SMIME")]
    [Browsable(true)]
    [ReadOnly(true)]
    public bool MessageEncrypted {
      get {
        try {return obj.IsEnvelopedMessage();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }
    
    /// <summary>
    /// String version of headers from the SMIME message.
    /// </summary>
    [Description("String version of headers from the SMIME message.")]
    [DefaultValue("")]
    [Category("SMIME")]
    [Browsable(true)]
    public string MessageHeadersString {
      get {
        try {return obj.GetHeadersText();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        // The text is parsed into the engine's header collection, which MessageHeaders then
        // exposes. The getter rebuilds text from the engine.
        try {obj.ParseHeaders(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Whether or not the current message is signed.
    /// </summary>
    [Description("Whether or not the current message is signed.")]
    [DefaultValue(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Category("SMIME")]
    [Browsable(true)]
    [ReadOnly(true)]
    public bool MessageSigned {
      get {
        try {return obj.IsSignedMessage();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Textual description of the signature hash algorithm.
    /// </summary>
    [Description("Textual description of the signature hash algorithm.")]
    [DefaultValue("SHA1")]
    [Category("SMIME")]
    [Browsable(true)]
    public string SigningAlgorithm {
      get {
        try {return obj.GetDigestAlgorithm();}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
      set {
        try {obj.SetDigestAlgorithm(value);}
        catch(EngineException e) { throw new ValroNixSmimeException(e);}
      }
    }

    /// <summary>
    /// Adds a certificate to the list of recipient certificates.
    /// </summary>
    public void AddRecipientCert(byte[] certEncoded){
      // License gate shared by every operation method. Validate runs with the current rtk, which
      // may be null. On success the flag skips later checks. If Validate throws, the flag stays
      // false and the next call checks again.
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      obj.AddCertificate(certEncoded);
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Sets the given configuration parameter.
    /// </summary>
    public string Config(string configurationString){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      // The exact, case-sensitive string "NodeID" is answered locally without reaching the engine.
      // Any other string goes to the engine's Config.
      if (configurationString == "NodeID") return ComponentInfo.GetNodeId();
      try {
      return obj.Config(configurationString);
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Decrypts the S/MIME message.
    /// </summary>
    public void Decrypt(){
     
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      obj.Decrypt();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Decrypts an S/MIME message and verifies its signature if signed.
    /// </summary>
    public void DecryptAndVerifySignature(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      obj.DecryptAndVerify();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Decrypts file and optionally verifies the signature.
    /// </summary>
    public void DecryptFile(string inputFile, string outputFile){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // The engine takes both paths directly. Any I/O done there surfaces here only if it arrives
      // as an EngineException.
      obj.DecryptStreams(inputFile, outputFile);
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Encrypts the S/MIME message.
    /// </summary>
    public void Encrypt(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // Recipient certificates are added beforehand through AddRecipientCert. The algorithm comes
      // from EncryptingAlgorithm.
      obj.Encrypt();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Encrypts the input file and calls the component's Encrypt method.
    /// </summary>
    public void EncryptFile(string inputFile, string outputFile){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      obj.EncryptStreams(inputFile, outputFile);
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// This method is used to get certificate information from the message.
    /// </summary>
    public void GetRecipientInfo(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // Runs the engine's report pass, which raises OnRecipientInfo through FireRecipientInfo.
      obj.Report();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Resets the state of the component.
    /// </summary>
    public void Reset(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // Clears the engine state after the license gate. The constructor's defaults are not
      // reapplied here.
      obj.ResetAll();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Sets an input stream from which to read the input message.
    /// </summary>
    public void SetInputStream(Stream inputStream){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // The stream is cast to MessageStreamAdapter. Any other Stream type throws
      // InvalidCastException, which passes through uncaught because only EngineException is
      // translated.
      obj.SetInputStream((App.Exceptions.MessageStreamAdapter)inputStream);
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Sets an output stream to which to write the encrypted,decrypted or signed file.
    /// </summary>
    public void SetOutputStream(Stream outputStream){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // Same cast as SetInputStream, so the output stream must also be a MessageStreamAdapter.
      obj.SetOutputStream((App.Exceptions.MessageStreamAdapter)outputStream);
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Encodes and signs the current message.
    /// </summary>
    public void Sign(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // Uses the Certificate property's signing certificate together with DetachedSignature,
      // IncludeCertificate, IncludeChain and SigningAlgorithm.
      obj.Sign();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Sign and encrypt the current message.
    /// </summary>
    public void SignAndEncrypt(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      obj.SignAndEncrypt();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
    /// <summary>
    /// Verifies the signature against the stored cert.
    /// </summary>
    public void VerifySignature(){
      if (!rtk_pass) {
        LicenseKeyStore.Validate(79, typeof(Smime), rtk);
        rtk_pass = true;
      }

      try {
      // Verification fills SignerCert and SignerCertChain and may raise OnSignerCertInfo.
      obj.Verify();
      } catch(EngineException e) { throw new ValroNixSmimeException(e);}
    }
  }
}
