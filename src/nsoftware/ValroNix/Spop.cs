/*
 * Wraps a mail-retrieval engine as a Windows Forms component that can be placed in a designer. The
 * constructor creates a MailEngine bound to this component and a shared lock object, seeds the
 * engine's defaults and runs a license check. After that, properties and methods forward to the
 * engine, and each EngineException is turned into a ValroNixSpopException or a ValroNixException.
 * The public Fire methods put engine callbacks into event-args objects and raise the matching
 * events, optionally marshalled onto a Control's thread through InvokeThrough; a failing handler
 * is reported through OnError and then to the engine. Each operation in the Methods region first
 * passes a one-time license gate tracked by rtk_pass.
 */
using System; 
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;



using App.Exceptions;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace nsoftware.ValroNix {
  /// <summary>The Spop component is used to retrieve messages from a mail server.</summary>
  [LicenseProvider(typeof(SpopExtraValues))]
  [DefaultEvent("OnTransfer")]
  public class Spop : System.ComponentModel.Component, IConnectionEventSink, ISecureEventSink, IEventRaiser, IComponentOptions {
    #region Method and Property Declarations

    /// <summary>
    /// The engine that every property and method forwards to, created once in the constructor and
    /// disposed in MyDispose. If the MailEngine constructor itself throws an EngineException, the
    /// constructor's catch leaves this null.
    /// </summary>
    internal MailEngine obj;
    /// <summary>
    /// Lock shared with the engine, which receives it in its constructor. Each Fire method holds it
    /// while it waits for a marshalled handler to finish.
    /// </summary>
    internal object syncObj;  

    // Keyword for the runtime license:
    private string rtk;

    /// <summary>
    /// Private key passed to LicenseManager.LockContext and UnlockContext. Only code holding this
    /// same object can unlock the context, so other code cannot replace the temporary context while
    /// it is locked.
    /// </summary>
    private static readonly object licenseManagerLock = new object();

    /// <summary>
    /// Returns whatever GetHttpContextBase yields and turns any exception into null, so the
    /// constructor treats a failure the same as having no context.
    /// </summary>
    private static object GetHttpContext() {
      try {
        return GetHttpContextBase();
      }
      catch {
        return null;
      }
    }
    private static object GetHttpContextBase() {
      return null;
    }

    /// <summary>
    /// The convenience constructors all funnel into the two-argument constructor. Each passes null
    /// for whichever of container and license key it lacks.
    /// </summary>
    public Spop() : this(null, (string)null) {}
    public Spop(string rtk) : this(null, rtk) {}
    public Spop(System.ComponentModel.IContainer container) : this(container, (string)null) {}
    /// <summary>
    /// Set once a license check has succeeded. The methods in the Methods region test it, so
    /// LicenseKeyStore.Validate runs only until one check succeeds rather than on every call.
    /// </summary>
    private bool rtk_pass = false;
    /// <summary>
    /// Registers with the container, builds the engine and seeds its defaults, then takes one of
    /// four license paths. Only the first two paths set rtk_pass; on the others the key check is
    /// deferred to the first method call.
    /// </summary>
    public Spop(System.ComponentModel.IContainer container, string rtk) {
      if (container != null) {
        // Joining the container means the container disposes this component when the container
        // itself is disposed.
        container.Add(this);
      }
      // Several of these seeds equal the DefaultValue attributes below: IncludeHeaders false,
      // MailServer, Password and User empty, MaxLines 0, MessageNumber 1, SigningAlgorithm SHA1
      // and Timeout 60. They must stay in step, because the designer does not serialize a property
      // whose value equals its DefaultValue.
      try {
        // All setup shares one try. If any call throws EngineException, the calls after it are
        // skipped and the exception is swallowed, so construction still reaches the license check.
        this.syncObj = new object();
        // The engine receives this component, which implements the event-sink interfaces, together
        // with syncObj, the same lock the Fire methods take.
        obj = new MailEngine(this, this.syncObj);
        // AuthMechanism and SSLStartMode are seeded as raw integers. Their properties cast the
        // stored integer to SpopAuthMechanisms and SpopSSLStartModes, so changing these numbers
        // changes which enum member the getters report.
        obj.SetAuthMechanism(0);   //AuthMechanism
        obj.SetIncludeHeaders(false);   //IncludeHeaders
        obj.SetMailServer("");   //MailServer
        obj.SetTopLineCount(0);   //MaxLines
        obj.SetMessageNumber(1);   //MessageNumber
        obj.SetPassword("");   //Password
        obj.SetSigningAlgorithm("SHA1");   //SigningAlgorithm
        obj.SetSslStartMode(3);   //SSLStartMode
        obj.SetConnectionTimeout(60);   //Timeout
        obj.SetUserName("");   //User
      }
      catch (EngineException) {
      }
      // A runtime license already present in ClientContext passes the gate at once, and no key is
      // stored.
      if (ClientContext.HasRuntimeLicense()) {
        rtk_pass = true;
      }
      else {
       // An explicit key is kept in rtk, so RuntimeLicense returns it, and is validated
       // immediately. If Validate throws, the exception leaves the constructor and rtk_pass stays
       // false.
       if (rtk != null) {   
        this.rtk = rtk; 
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;
        }
	else if (GetHttpContext() != null && LicenseManager.CurrentContext.UsageMode == LicenseUsageMode.Runtime) {
	  lock (typeof(LicenseManager)) {
	    LicenseContext oldContext = LicenseManager.CurrentContext;
	    try {
	      LicenseManager.CurrentContext = new RuntimeLicenseContext();
	      LicenseManager.LockContext(licenseManagerLock);
	      LicenseManager.Validate(typeof(Spop), this);
	    }
	    catch (Exception) {
	      // Intentionally ignore this exception.
	    }
	    finally {
	      LicenseManager.UnlockContext(licenseManagerLock);
	      LicenseManager.CurrentContext = oldContext;
	    }
	  }
	}
	else {
	  // The standard LicenseManager check runs here; a failed check throws LicenseException out of
	  // the constructor. The returned License is kept in lob for MyDispose to release, and
	  // rtk_pass stays false, so the first method call also runs LicenseKeyStore.Validate.
	  lob = LicenseManager.Validate(typeof(Spop), this);	
  	}
      }
    }

    /// <summary>
    /// Holds the License from the constructor's last branch. It is null after every other branch
    /// and is cleared again once disposed.
    /// </summary>
    System.ComponentModel.License lob = null;

    /// <summary>
    /// Releases the License first and nulls lob, so a second call does not dispose it again. obj is
    /// disposed without being cleared, so each call reaches obj.Dispose.
    /// </summary>
    void MyDispose() {
      if (lob != null) {
        lob.Dispose();
        lob = null;
      }
      if (obj != null) obj.Dispose();
    }

    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Category("SPOP")]
    [Description("Runtime license key (derived automatically from the development license).")]
    [Browsable(false)]
    public string RuntimeLicense {
      // A non-empty stored key is returned as is. Otherwise LicenseKeyStore.b is called with s set
      // to 0 and passed by ref, its result is cached in rtk, and any exception is ignored. A null
      // result is reported as an empty string, so this getter never returns null.
      get { 
        if (rtk != null && rtk.Length > 0) return rtk;  
        try {
          int s = 0;
          rtk = LicenseKeyStore.b('\u0018', typeof(Spop), ref s);
        }
        catch (Exception) {
          // Intentionally ignore this exception
        }  
        if (rtk == null) 
          return "";
        else
          return rtk; 
      }
      // Null and empty values leave the key unchanged. Example: assigning "ABC" stores it;
      // assigning "-" first stores "-" and then clears rtk to null, so the next get falls back to
      // LicenseKeyStore.b.
      set {
        if (value != null && value.Length > 0) 
          rtk = value;  
        if (value == "-")
          rtk = null;
      }
    }
    /// <summary>
    /// MyDispose runs inside try, so base.Dispose still runs and the component still leaves its
    /// site's container, even if releasing the license or the engine throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      }
      finally {
        base.Dispose(disposing);
      }
    }

    /// <summary>Information about the component. Click to visit the product web page.</summary>
    [Description("Information about the component. Click to visit the product web page.")]
    [ParenthesizePropertyName(true)]
    [Editor(typeof(AboutSpopTypeEditor), typeof(UITypeEditor)), DefaultValue("IP*Works! S/MIME V9 - www.vendor.example")]
    public string About { get { return "IP*Works! S/MIME V9 [Build 5962]"; } set {  } }
    /// <summary>Fired to indicate changes in connection state.</summary>
    public delegate void OnConnectionStatusHandler(object sender, SpopConnectionStatusEventArgs e);
    /// <summary>
    /// Each event is raised by its matching Fire method. OnError is also raised directly from the
    /// other Fire methods' catch blocks when their handlers throw.
    /// </summary>
    [Description("Fired to indicate changes in connection state.")]
    public event OnConnectionStatusHandler OnConnectionStatus; 
    /// <summary>Fired when the message completes transferring.</summary>
    public delegate void OnEndTransferHandler(object sender, SpopEndTransferEventArgs e);
    [Description("Fired when the message completes transferring.")]
    public event OnEndTransferHandler OnEndTransfer; 
    /// <summary>Information about errors during data delivery.</summary>
    public delegate void OnErrorHandler(object sender, SpopErrorEventArgs e);
    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError; 
    /// <summary>Fired for every message header being retrieved.</summary>
    public delegate void OnHeaderHandler(object sender, SpopHeaderEventArgs e);
    [Description("Fired for every message header being retrieved.")]
    public event OnHeaderHandler OnHeader; 
    /// <summary>Fired for every message listed by ListMessageSizes and/or ListMessageUIDs .</summary>
    public delegate void OnMessageListHandler(object sender, SpopMessageListEventArgs e);
    [Description("Fired for every message listed by ListMessageSizes and/or ListMessageUIDs .")]
    public event OnMessageListHandler OnMessageList; 
    /// <summary>Traces the commands sent to the mail server, and the respective replies.</summary>
    public delegate void OnPITrailHandler(object sender, SpopPITrailEventArgs e);
    [Description("Traces the commands sent to the mail server, and the respective replies.")]
    public event OnPITrailHandler OnPITrail; 
    /// <summary>Fired after the server presents its certificate to the client.</summary>
    public delegate void OnSSLServerAuthenticationHandler(object sender, SpopSSLServerAuthenticationEventArgs e);
    /// <summary>
    /// Handlers may change Accept on the event args. FireSSLServerAuthentication copies the final
    /// value back into the caller's array.
    /// </summary>
    [Description("Fired after the server presents its certificate to the client.")]
    public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication; 
    /// <summary>Shows the progress of the secure connection.</summary>
    public delegate void OnSSLStatusHandler(object sender, SpopSSLStatusEventArgs e);
    [Description("Shows the progress of the secure connection.")]
    public event OnSSLStatusHandler OnSSLStatus; 
    /// <summary>Fired when the message starts transferring.</summary>
    public delegate void OnStartTransferHandler(object sender, SpopStartTransferEventArgs e);
    [Description("Fired when the message starts transferring.")]
    public event OnStartTransferHandler OnStartTransfer; 
    /// <summary>Fired while the message gets transferred from MailServer .</summary>
    public delegate void OnTransferHandler(object sender, SpopTransferEventArgs e);
    /// <summary>
    /// This is the class's DefaultEvent, so double-clicking the component in a designer wires a
    /// handler here.
    /// </summary>
    [Description("Fired while the message gets transferred from MailServer .")]
    public event OnTransferHandler OnTransfer; 

    /// <summary>
    /// When this is set and a Fire method runs on another thread, the handler is marshalled onto
    /// this control's thread. When it is null, handlers run on whichever thread called the Fire
    /// method.
    /// </summary>
    private Control invoker = null;
    /// <summary>If set to a valid Control, all event calls are synchronized through it.</summary>
    [DefaultValue(null)]
    [Browsable(true)]
    [Description("If set to a valid Control, all event calls are synchronized through it.")]
    public Control InvokeThrough {
      get { return invoker; }
      set { invoker = value; }
    } 

    /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot { 
      // Read and written through the engine. The Fire methods lock the syncObj field, which this
      // setter does not change.
      get { return obj.GetSyncRoot(); } 
      set { obj.SetSyncRoot(value); } 
    }

    #region Event Handlers
    /// <summary>
    /// Builds the args, runs the handler directly or through InvokeThrough, and turns a handler
    /// exception into OnError plus ReportException. Every Fire method below repeats this dispatch
    /// with its own arguments.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
      // Returning early when nobody listens skips building the args and reading the engine's
      // charset.
      if (OnConnectionStatus == null) return;
      SpopConnectionStatusEventArgs e = new SpopConnectionStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._ConnectionEvent = connectionEvent;
      e._StatusCode = statusCode;
      e._Description = description;
      try {
        // InvokeRequired is true only when the caller is off the control's thread. A call already
        // on that thread runs the handler directly, without marshalling.
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            // BeginInvoke queues the handler on the control's thread. This thread then holds
            // syncObj and calls ThreadWaiter.Wait with a 10 ms argument until the call completes,
            // so the Fire method never returns before the handler has run.
            IAsyncResult invokeResult = invoker.BeginInvoke(OnConnectionStatus, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            // Finishes the asynchronous call started by BeginInvoke once it reports completion.
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnConnectionStatus(this, e);
        }
      } catch (Exception ex2) {
        // A handler exception is wrapped with code -1 and a prefixed message; for example, a
        // handler throwing "boom" yields an EngineException carrying "External application error:
        // boom".
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          // OnError is invoked directly here rather than through FireError, so it runs on the
          // current thread and is not marshalled through InvokeThrough.
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          // The engine learns of the failure only after any OnError handler has run.
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// Same dispatch as FireConnectionStatus for the end of a transfer; direction is passed through
    /// unchanged.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer == null) return;
      SpopEndTransferEventArgs e = new SpopEndTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnEndTransfer, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnEndTransfer(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// Dispatches OnError itself. Its catch only wraps the exception and reports it to the engine,
    /// without raising OnError again, since the handler that failed is OnError.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      // With no OnError handler attached, the error is dropped here and nothing is reported to the
      // engine.
      if (OnError == null) return;
      SpopErrorEventArgs e = new SpopErrorEventArgs();
      e.Charset = obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnError, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnError(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
        obj.ReportException(ee);
      }
    }
    /// <summary>
    /// Carries one header field and its value per call, with the same marshalling and error
    /// conversion as the other Fire methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireHeader(string field, string value) {
      if (OnHeader == null) return;
      SpopHeaderEventArgs e = new SpopHeaderEventArgs();
      e.Charset = obj.GetCharset();
      e._Field = field;
      e._Value = value;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnHeader, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnHeader(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// Each call carries one listed message's number, UID and size together, dispatched through the
    /// shared pattern.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireMessageList(int messageNumber, string messageUID, int messageSize) {
      if (OnMessageList == null) return;
      SpopMessageListEventArgs e = new SpopMessageListEventArgs();
      e.Charset = obj.GetCharset();
      e._MessageNumber = messageNumber;
      e._MessageUID = messageUID;
      e._MessageSize = messageSize;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnMessageList, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnMessageList(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// Passes the trace direction and text through unchanged; a throwing handler is reported like
    /// any other.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FirePITrail(int direction, string message) {
      if (OnPITrail == null) return;
      SpopPITrailEventArgs e = new SpopPITrailEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._Message = message;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnPITrail, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnPITrail(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// accept is a one-element array used as an in/out flag: element 0 seeds e._Accept and later
    /// receives the handler's final choice. With no handler attached, the array is never touched;
    /// otherwise a null or empty array throws before the try.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
      if (OnSSLServerAuthentication == null) return;
      SpopSSLServerAuthenticationEventArgs e = new SpopSSLServerAuthenticationEventArgs();
      e.Charset = obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._Status = status;
      e._Accept = accept[0];
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnSSLServerAuthentication, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnSSLServerAuthentication(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

      // Runs after the catch, so the Accept value is written back even when the handler threw. If
      // the handler threw before changing Accept, the original value comes back.
      accept[0] = e._Accept;
    }
    /// <summary>
    /// Forwards one progress message for the secure connection through the shared dispatch pattern.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireSSLStatus(string message) {
      if (OnSSLStatus == null) return;
      SpopSSLStatusEventArgs e = new SpopSSLStatusEventArgs();
      e.Charset = obj.GetCharset();
      e._Message = message;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnSSLStatus, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnSSLStatus(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// Marks the start of a transfer; direction is passed through unchanged, as in FireEndTransfer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer == null) return;
      SpopStartTransferEventArgs e = new SpopStartTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnStartTransfer, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnStartTransfer(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    /// <summary>
    /// Carries transfer progress and the current chunk in text, along with the EOL flag.
    /// bytesTransferred is a long, so counts beyond int range are reported.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL) {
      if (OnTransfer == null) return;
      SpopTransferEventArgs e = new SpopTransferEventArgs();
      e.Charset = obj.GetCharset();
      e._Direction = direction;
      e._BytesTransferred = bytesTransferred;
      e._PercentDone = percentDone;
      e._TextB = text;
      e._EOL = EOL;
      try {
        if (invoker != null && invoker.InvokeRequired) {
          lock(syncObj) {
            IAsyncResult invokeResult = invoker.BeginInvoke(OnTransfer, new object[] {this, e});
            while (!invokeResult.IsCompleted) {
              ThreadWaiter.Wait(syncObj, 10);
            }
            invoker.EndInvoke(invokeResult);
          }
        }
        else {
          OnTransfer(this, e);
        }
      } catch (Exception ex2) {
        EngineException ee = new EngineException(ex2, -1, "External application error: " + ex2.Message);
          if (OnError != null) {
            SpopErrorEventArgs errorArgs = new SpopErrorEventArgs();
            errorArgs._ErrorCode = ee.GetCode();
            errorArgs._Description = ee.GetDescription();
            OnError(this, errorArgs);
          }
          obj.ReportException(ee);
      }

    }
    #endregion


    #region Properties
    /// <summary>The current selected certificate.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The current selected certificate.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]

    public Certificate Certificate {
      // Each read wraps the engine's handle in a new Certificate, so two reads return distinct
      // objects; a null handle gives null.
      get {
        try {
          CertificateHandle v = obj.GetCertificate();
          return v != null ? new Certificate(v) : null;
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

      // Only the unwrapped handle reaches the engine; assigning null passes null to the engine.
      set {
        try {
          obj.SetCertificate((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

    }
    /// <summary>
    /// The designer writes Certificate into generated code only while it is non-null. This check
    /// calls the getter, so it goes through the engine.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeCertificate() { return this.Certificate != null; }
    /// <summary>A set of properties related to firewall access.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("A set of properties related to firewall access.")]

    public Firewall Firewall {
      // Like the certificate properties, each read wraps the engine's settings in a new Firewall
      // object, or returns null.
      get {
        try {
          FirewallSettings v = obj.GetFirewall();
          return v != null ? new Firewall(v) : null;
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

      set {
        try {
          obj.SetFirewall((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeFirewall() { return this.Firewall != null; }
    /// <summary>Collection of the message headers as retrieved from the server.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Collection of the message headers as retrieved from the server.")]

    public HeaderList MessageHeaders {
      // Returns a new HeaderList over the engine's headers on every read. Unlike most properties
      // here, an EngineException becomes ValroNixException rather than ValroNixSpopException.
      get {
        try {
          return new HeaderList(obj.GetMessageHeaders(), true);
        }
        catch (EngineException e) {
          throw new ValroNixException(e);
        }
      }
    }
    /// <summary>A collection of recipients for the current message.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    [Category("SPOP")]
    [Description("A collection of recipients for the current message.")]

    public MessageRecipientList MessageRecipients {
      // Same wrapping as MessageHeaders, including the conversion to ValroNixException.
      get {
        try {
          return new MessageRecipientList(obj.GetRecipients(), true);
        }
        catch (EngineException e) {
          throw new ValroNixException(e);
        }
      }
    }
    /// <summary>Contains the certificate of the message signer.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Contains the certificate of the message signer.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]

    public Certificate SignerCert {
      // Same handle wrapping as Certificate; the setter passes the unwrapped handle, or null.
      get {
        try {
          CertificateHandle v = obj.GetSignerCert();
          return v != null ? new Certificate(v) : null;
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

      set {
        try {
          obj.SetSignerCert((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSignerCert() { return this.SignerCert != null; }
    /// <summary>The certificate chain of the signing certificate.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(false)]
    [Category("SPOP")]
    [Description("The certificate chain of the signing certificate.")]

    public CertificateList SignerCertChain {
      // Also converts to ValroNixException; each read builds a new CertificateList over the
      // engine's chain.
      get {
        try {
          return new CertificateList(obj.GetSignerCertChain(), true);
        }
        catch (EngineException e) {
          throw new ValroNixException(e);
        }
      }
    }
    /// <summary>Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]

    public Certificate SSLAcceptServerCert {
      get {
        try {
          CertificateHandle v = obj.GetSslAcceptServerCert();
          return v != null ? new Certificate(v) : null;
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

      set {
        try {
          obj.SetSslAcceptServerCert((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }
    /// <summary>The certificate to be used during SSL negotiation.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The certificate to be used during SSL negotiation.")]
    [Editor(typeof(CertificateUITypeEditor), typeof(UITypeEditor))]

    public Certificate SSLCert {
      get {
        try {
          CertificateHandle v = obj.GetSslCert();
          return v != null ? new Certificate(v) : null;
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

      set {
        try {
          obj.SetSslCert((value != null) ? value.Unwrap() : null);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

    }
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLCert() { return this.SSLCert != null; }
    /// <summary>The server certificate for the last established connection.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The server certificate for the last established connection.")]
    [ReadOnly(true)]

    public Certificate SSLServerCert {
      // There is no setter, so the handle always comes from the engine.
      get {
        try {
          CertificateHandle v = obj.GetSslServerCert();
          return v != null ? new Certificate(v) : null;
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }

    }
    /// <summary>
    /// Returns false so the designer never serializes this value, which comes from the engine
    /// rather than from the user.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool ShouldSerializeSSLServerCert() { return false; }
    #endregion

    #region Configuration Settings

    /// <summary>The authentication mechanism to be used when connecting to the mail server.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The authentication mechanism to be used when connecting to the mail server.")]
    [DefaultValue(SpopAuthMechanisms.amUserPassword)]
    public SpopAuthMechanisms AuthMechanism {
      get {
        try {
          // The engine stores an integer that is cast without a range check. An integer with no
          // named member comes back as that raw enum value.
          return (SpopAuthMechanisms)obj.GetAuthMechanism();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetAuthMechanism((int)value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Used to send additional commands directly to the server.</summary>
    [Browsable(false)]
    [Category("SPOP")]
    [Description("Used to send additional commands directly to the server.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Command {
      // The getter returns an empty string and never reads the engine. Only the setter reaches it,
      // sending the value to SetCustomCommand.
      get {
        try {
          return "";
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetCustomCommand(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Shows whether the component is connected.</summary>
    [Browsable(false)]
    [Category("SPOP")]
    [Description("Shows whether the component is connected.")]
    [DefaultValue(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Connected {
      get {
        try {
          return obj.IsConnected();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      // Assigning forwards the flag to SetConnected, whereas the Connect and Disconnect methods
      // start BeginLogin and BeginQuit.
      set {
        try {
          obj.SetConnected(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The current status of the component.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Idle {
      get {
        try {
          return obj.IsIdle();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Instructs the component to include the headers in the MessageText and LocalFile.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Instructs the component to include the headers in the MessageText and LocalFile.")]
    [DefaultValue(false)]
    public bool IncludeHeaders {
      get {
        try {
          return obj.GetIncludeHeaders();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetIncludeHeaders(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The last reply from the server.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The last reply from the server.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string LastReply {
      get {
        try {
          return obj.GetLastReply();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The name of the local host or user-assigned IP interface through which connections are initiated or accepted.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The server port for POP (default 110).</summary>
    [Browsable(false)]
    [Category("SPOP")]
    [Description("The server port for POP (default 110).")]
    [DefaultValue(110)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int MailPort {
      // Hidden from both the property grid and designer serialization, so it can be set only in
      // code.
      get {
        try {
          return obj.GetMailPort();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetMailPort(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The name or address of a mail server (internet post office server).</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The name or address of a mail server (internet post office server).")]
    [DefaultValue("")]
    public string MailServer {
      get {
        try {
          return obj.GetMailServer();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetMailServer(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The maximum number of message lines besides headers to retrieve.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The maximum number of message lines besides headers to retrieve.")]
    [DefaultValue(0)]
    public int MaxLines {
      // Stored in the engine as its top-line count; the constructor seeds 0, matching
      // DefaultValue.
      get {
        try {
          return obj.GetTopLineCount();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetTopLineCount(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Provides the raw message content.</summary>
    [Browsable(false)]
    [Category("SPOP")]
    [Description("Provides the raw message content.")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte[] MessageB {
      // Returns the engine's body bytes directly; Message decodes the same bytes into text.
      get {
        try {
          return obj.GetBodyBytes();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Provides the raw message content.</summary>
    [Browsable(false)]
    [Category("SPOP")]
    [Description("Provides the raw message content.")]
    [DefaultValue("")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string Message {
      // Decodes GetBodyBytes with the engine's current charset on every read, so changing the
      // charset changes the text returned for the same bytes. MessageText instead reads
      // GetMessageBody, a separate engine value.
      get {
        try {
          return CertificateTextDecoder.ToText(obj.GetBodyBytes(), obj.GetCharset());
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The value of the CC header of the last retrieved message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The value of the CC header of the last retrieved message.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageCc {
      get {
        try {
          return obj.GetCc();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The number of messages in the mailbox.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The number of messages in the mailbox.")]
    [DefaultValue(0)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int MessageCount {
      get {
        try {
          return obj.GetMessageCount();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The value of the date header of the last retrieved message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The value of the date header of the last retrieved message.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageDate {
      get {
        try {
          return obj.GetDate();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Whether or not the current message is encrypted.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Whether or not the current message is encrypted.")]
    [DefaultValue(false)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool MessageEncrypted {
      get {
        try {
          return obj.IsMessageEncrypted();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The value of the from header of the last retrieved message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The value of the from header of the last retrieved message.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageFrom {
      get {
        try {
          return obj.GetFrom();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>A string representation of the full headers of the message as retrieved from the server.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("A string representation of the full headers of the message as retrieved from the server.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageHeadersString {
      get {
        try {
          return obj.GetHeadersText();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Current (selected) message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Current (selected) message.")]
    [DefaultValue(1)]
    public int MessageNumber {
      // Selects the message that the current-message operations, such as Retrieve and Delete, act
      // on. The constructor seeds 1, matching DefaultValue.
      get {
        try {
          return obj.GetMessageNumber();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetMessageNumber(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The value of the Reply-To header of the last retrieved message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The value of the Reply-To header of the last retrieved message.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageReplyTo {
      get {
        try {
          return obj.GetReplyTo();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Whether or not the current message is signed.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Whether or not the current message is signed.")]
    [DefaultValue(false)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool MessageSigned {
      get {
        try {
          return obj.IsMessageSigned();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The size in bytes of the current message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The size in bytes of the current message.")]
    [DefaultValue(0)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int MessageSize {
      get {
        try {
          return obj.GetMessageSize();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The value of the Subject header of the last retrieved message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The value of the Subject header of the last retrieved message.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageSubject {
      get {
        try {
          return obj.GetSubject();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The full text of the message as retrieved from the server.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The full text of the message as retrieved from the server.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageText {
      // Comes from GetMessageBody, not from the bytes behind Message and MessageB.
      get {
        try {
          return obj.GetMessageBody();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The value of the To header of the last retrieved message.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The value of the To header of the last retrieved message.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageTo {
      get {
        try {
          return obj.GetTo();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The unique identifier of the message as specified by the server.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The unique identifier of the message as specified by the server.")]
    [DefaultValue("")]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageUID {
      get {
        try {
          return obj.GetMessageUid();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The password for the mailbox user.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The password for the mailbox user.")]
    [DefaultValue("")]
    public string Password {
      get {
        try {
          return obj.GetPassword();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetPassword(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Textual description of the signature hash algorithm.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Textual description of the signature hash algorithm.")]
    [DefaultValue("SHA1")]
    public string SigningAlgorithm {
      // Passed to the engine as text; the constructor seeds "SHA1" through this same setter,
      // matching DefaultValue.
      get {
        try {
          return obj.GetSigningAlgorithm();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetSigningAlgorithm(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Determines how the component starts the SSL negotiation.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Determines how the component starts the SSL negotiation.")]
    [DefaultValue(SpopSSLStartModes.sslNone)]
    public SpopSSLStartModes SSLStartMode {
      get {
        try {
          // Cast from the engine's integer like AuthMechanism, so an unnamed integer comes back as
          // a raw enum value.
          return (SpopSSLStartModes)obj.GetSslStartMode();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetSslStartMode((int)value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>A timeout for the component.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    public int Timeout {
      // The getter reads GetTimeout while the setter calls SetConnectionTimeout; the constructor
      // seeds 60 through that setter.
      get {
        try {
          return obj.GetTimeout();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetConnectionTimeout(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>Cumulative size in bytes of messages in the mailbox (including headers).</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("Cumulative size in bytes of messages in the mailbox (including headers).")]
    [DefaultValue(0L)]
    [ReadOnly(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public long TotalSize {
      // A long, so mailbox totals beyond int range can be represented, while MessageSize is an
      // int.
      get {
        try {
          return obj.GetTotalSize();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    /// <summary>The user identifier for the mailbox.</summary>
    [Browsable(true)]
    [Category("SPOP")]
    [Description("The user identifier for the mailbox.")]
    [DefaultValue("")]
    public string User {
      get {
        try {
          return obj.GetUserName();
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
      set {
        try {
          obj.SetUserName(value);
        }
        catch (EngineException e) {
          throw new ValroNixSpopException(e);
        }
      }
    }

    #endregion
    #region Methods    
    /// <summary>This method is used to set or retrieve component configuration settings.</summary>
    public string Config(string configurationString) {
      // This one-time license gate is shared by every method below. If no check has passed yet,
      // rtk (possibly null) is validated and rtk_pass is set, so later calls skip it. The gate
      // sits outside the try, so a failing Validate propagates unconverted and rtk_pass stays
      // false.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      // "NodeID" is matched exactly and case-sensitively, and the answer comes from
      // ComponentInfo.GetNodeId without touching the engine. Any other string goes to the engine.
      if (configurationString == "NodeID") 
        return System.Convert.ToString(ComponentInfo.GetNodeId());

      try {
        // The engine reads and writes settings through this single string, and its return value is
        // passed through unchanged.
        return obj.Config(configurationString);
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }

    #region Connect Method

    /// <summary>Connects to the mail server with the user identifier and password information.</summary>
    public void Connect() {

      // Same gate as Config; the login itself is started by BeginLogin, and any EngineException
      // surfaces as ValroNixSpopException.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginLogin();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region Decrypt Method

    /// <summary>Decrypts the current message.</summary>
    public void Decrypt() {

      // After the gate, decryption is left entirely to the engine's Decrypt.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.Decrypt();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region DecryptAndVerifySignature Method

    /// <summary>Decrypts the current message and then verifies its signature (multipart-signed-encrypted message).</summary>
    public void DecryptAndVerifySignature() {

      // Uses the engine's combined DecryptAndVerify rather than Decrypt followed by
      // VerifySignature.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.DecryptAndVerify();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region Delete Method

    /// <summary>Deletes the current message from the mailbox.</summary>
    public void Delete() {

      // Deletion is started by BeginDelete on the engine.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginDelete();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region Disconnect Method

    /// <summary>Disconnects from the mail server and closes the mailbox.</summary>
    public void Disconnect() {

      // The quit sequence is started by BeginQuit on the engine.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginQuit();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region DoEvents Method

    /// <summary>Processes events from the internal message queue.</summary>
    public void DoEvents() {

      // Even this helper passes the gate before the engine processes its queued events.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.DoEvents();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region Interrupt Method

    /// <summary>Interrupts the current method.</summary>
    public void Interrupt() {

      // If the gate has not passed yet, the first call runs Validate before asking the engine to
      // interrupt.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.Interrupt();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region ListMessageSizes Method

    /// <summary>Lists the sizes of each message in the mailbox.</summary>
    public void ListMessageSizes() {

      // Starts BeginList; the entries are delivered through OnMessageList rather than returned.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginList();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region ListMessageUIDs Method

    /// <summary>Lists the unique identifiers of each message in the mailbox.</summary>
    public void ListMessageUIDs() {

      // Starts BeginUidl; like ListMessageSizes, it returns nothing itself.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginUidl();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region LocalizeDate Method

    /// <summary>Converts a date from universal time format to local time format.</summary>
    public string LocalizeDate(string dateTime) {

      // Besides Config, this is the only method here that returns a value; the conversion is done
      // entirely by the engine.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        return obj.LocalizeDate(dateTime);
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region Reset Method

    /// <summary>Sends the 'RSET' command to the current mail server.</summary>
    public void Reset() {

      // Starts BeginReset on the engine.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginReset();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region Retrieve Method

    /// <summary>Gets the message with the current MessageNumber.</summary>
    public void Retrieve() {

      // Starts BeginRetrieve for the message selected by MessageNumber.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginRetrieve();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region RetrieveHeaders Method

    /// <summary>Gets the headers of the current message and fires the OnHeader event for each one.</summary>
    public void RetrieveHeaders() {

      // Starts BeginRetrieveTop rather than BeginRetrieve.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.BeginRetrieveTop();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region SetMessageStream Method

    /// <summary>Sets the retrieved message stream to be written to.</summary>
    public void SetMessageStream(System.IO.Stream messageStream) {

      // messageStream must be a MessageStreamAdapter or null. Any other Stream makes the cast
      // throw InvalidCastException, which the EngineException catch does not convert.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.SetMessageStream((MessageStreamAdapter)messageStream);
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #region VerifySignature Method

    /// <summary>Checks whether the signature on the current signed message is valid, verifying the integrity of the message.</summary>
    public void VerifySignature() {

      // After the gate, VerifySignature runs on the engine, and an EngineException it throws
      // reaches the caller as ValroNixSpopException.
      if (!rtk_pass) {
        LicenseKeyStore.Validate('\u0018', typeof(Spop), rtk);
        rtk_pass = true;  
      }
      try {
        obj.VerifySignature();
      }
      catch (EngineException e) {
        throw new ValroNixSpopException(e);
      }
    }
    #endregion

    #endregion
    #endregion
  }
}
