/*
 * Runs a TLS session over a transport with Windows security-context calls. StartHandshake acquires
 * or reuses a credential handle and, on a client, sends the first token. Encrypted bytes arrive
 * through AppendReceivedData, which sends them to ProcessHandshake until the context is
 * established and to DecryptReceived after that. All received bytes share the 64 KB buffer cframe:
 * while a session is open, its first framebase bytes are plaintext waiting for the host, and the
 * bytes up to frame are still unprocessed. Plaintext leaves through the transport's
 * OnDecryptedData or through ReadDecrypted, and WriteEncrypted splits outgoing data into records
 * sized by ReadStreamSizes. Status, certificate checks and errors go to the owner set by
 * SetSslEvents, so that must be set before StartHandshake.
 */
using System;
using System.Net.Sockets;

using nsoftware.Sys.Internal.Public;

namespace App.Exceptions
{
  internal sealed class SecureChannel : ClientContext, ISecureChannel
  {
    /// <summary>
    /// Set once by the static constructor; together with forceAlertCheck it turns on the alert
    /// detection in DecryptReceived.
    /// </summary>
    private static bool isWindowsXP;

    private static bool forceAlertCheck;

    static SecureChannel()
    {
      isWindowsXP = false;
      forceAlertCheck = false;
      // Only an OS version of exactly 5.1 sets the flag; 5.2 or 6.1, for example, leave it false.
      Version osVersion = Environment.OSVersion.Version;
      isWindowsXP = osVersion.Major == 5 && osVersion.Minor == 1;
    }

    // decrypted data is available / session is open
    private bool haveData = false;
    // session keys are established
    private bool haveSecret = false;
    // remote end signaled end of session
    private bool sessionClosed = false;
    // handshake in progress
    private bool isReading = false;
    /// <summary>
    /// Chooses initiating (client) or accepting (server) calls, and decides whose certificate
    /// ProcessHandshake checks.
    /// </summary>
    private bool isClient = true;
    /// <summary>
    /// Set by DecryptReceived when the peer asks to renegotiate and renegotiation is allowed;
    /// ProcessReceived consumes it by restarting the handshake.
    /// </summary>
    private bool forceRenegotiate = false;
    /// <summary>
    /// When true, StartHandshake keeps an existing credential handle whose remembered parameters
    /// still match; otherwise it acquires a fresh handle each time.
    /// </summary>
    private bool reuseSession = false;
    /// <summary>
    /// Passed to credential acquisition. On a server it also requests client authentication and
    /// makes ProcessHandshake check the client's certificate; a client checks the server's
    /// certificate either way.
    /// </summary>
    private bool validateCertificate = true;
    private bool isDefault = false;
    private bool returnTree = false;
    private bool renegotiate = true;
    private int sslProtocol = 0;
    private int credentialFlags = 0;
    private int validationMode = 0;
    /// <summary>
    /// Count of decrypted bytes at the start of cframe that the host has not taken yet; during a
    /// handshake it marks where the handshake bytes begin.
    /// </summary>
    private int framebase = 0;
    /// <summary>
    /// Count of valid bytes in cframe; the bytes between framebase and frame are still encrypted or
    /// are handshake data.
    /// </summary>
    private int frame = 0;
    /// <summary>
    /// The three sizes are filled by ReadStreamSizes once the handshake succeeds, and
    /// WriteEncrypted uses them to lay out each record.
    /// </summary>
    private int eTotalHeaderSize = 0;
    private int eMaxPlain = 0;
    private int eTrailerSize = 0;
    /// <summary>
    /// Passed unchanged to chain building in VerifyCertificate.
    /// </summary>
    private int certRevocationCheck = 0;
    private string hostName = "";
    private string targetName = "";
    /// <summary>
    /// Filled from the constructor's targetHost argument and passed as the store argument when
    /// credentials are matched or acquired.
    /// </summary>
    private string sslCertStore = "";
    // our "secure" receive buffer
    private byte[] cframe = null;
    /// <summary>
    /// Scratch record buffer of header + maximum plaintext + trailer bytes; WriteEncrypted reuses
    /// it for every record, and sendLock serializes that reuse.
    /// </summary>
    private byte[] eMaxEncrypt = null;
    private object sendLock = new object();
    private object receiveLock = new object();
    private CredentialHandle credHandle = null;
    /// <summary>
    /// Security context handle, created by the first context call and updated by later ones;
    /// GetSecurityContext exposes it and Close deletes it.
    /// </summary>
    private SecHandle credHandleHandle = null;
    private Certificate extCreds = null;
    private TransportStream cpipe = null;
    private SslEventHandlers mySocket = null;

    /// <summary>
    /// Class constructor
    /// </summary>
    public SecureChannel(bool isClient, bool isDefault, int proto, string targetHost, int validateMode, bool clientAuth, int checkRevs, bool treeCert)
      : base(new Object())
    {
      // The clientAuth argument sets reuseSession and targetHost sets sslCertStore; hostName and
      // targetName stay empty until their setters run.
      this.isClient = isClient;
      this.isDefault = isDefault;
      this.sslProtocol = proto;
      this.sslCertStore = targetHost;
      this.validationMode = validateMode;
      this.reuseSession = clientAuth;
      this.certRevocationCheck = checkRevs;
      this.returnTree = treeCert;
    }

    /// <summary>
    /// Class destructor
    /// </summary>
    ~SecureChannel()
    {
      // Only deletes the security context; exceptions are swallowed because one escaping a
      // finalizer would end the process.
      try
      {
        Close();
      }
      catch { }
    }

    /// <summary>
    /// Host name used when acquiring credentials
    /// </summary>
    public void SetHostName(string serviceName)
    {
      this.hostName = serviceName;
    }

    /// <summary>
    /// Target name used for the security context
    /// </summary>
    public void SetTargetName(string principalName)
    {
      this.targetName = principalName;
    }

    public void SetValidateCertificate(bool checkCertNames)
    {
      validateCertificate = checkCertNames;
    }

    /// <summary>
    /// Specifies external credentials
    /// </summary>
    public void SetCertificateProvider(Certificate externalCreds)
    {
      extCreds = externalCreds;
    }

    /// <summary>
    /// Credential handle returned to the host.
    /// </summary>
    public object GetCredentials()
    {
      // Null until StartHandshake has acquired or kept a handle.
      return credHandle;
    }

    /// <summary>
    /// Credential handle supplied by the host.
    /// </summary>
    public void SetCredentials(object value)
    {
      // The cast throws InvalidCastException for any non-null object that is not a
      // CredentialHandle; null clears the handle, so the next StartHandshake acquires a new one.
      credHandle = (CredentialHandle)value;
    }

    /// <summary>
    /// Credential flags
    /// </summary>
    public void SetCredentialFlags(int contextReq)
    {
      credentialFlags = contextReq;
    }

    public void SetSecurityCallback(ServerCallback tlsInfo)
    {
    }

    /// <summary>
    /// Pass a reference to the owner of this object
    /// </summary>
    public void SetSslEvents(SslEventHandlers sslExec)
    {
      mySocket = sslExec;
    }

    public void SetReuseCredentials(bool reuseSession)
    {
      this.reuseSession = reuseSession;
    }

    public void SetBuildFullChain(bool returnTree)
    {
      this.returnTree = returnTree;
    }

    public void SetAllowRenegotiation(bool renegotiate)
    {
      this.renegotiate = renegotiate;
    }

    /// <summary>
    /// Returns null before the first context call and after Close.
    /// </summary>
    public object GetSecurityContext()
    {
      return credHandleHandle;
    }

    /// <summary>
    /// Start SSL processing before transmitting data
    /// </summary>
    public void StartHandshake(TransportStream sslImpl)
    {
      // Allocates a fresh receive buffer and clears the session flags; isReading is set first, so
      // data that reaches a server goes to ProcessHandshake.
      cpipe = sslImpl;
      cframe = new byte[65536];
      sessionClosed = false;
      haveData = haveSecret = false;
      isReading = true;

      try
      {
        IntPtr pHandle = (IntPtr.Zero);
        // An external certificate's context takes part in both matching and acquisition.
        if (extCreds != (null))
          pHandle = extCreds.GetContext();

        // Example: with reuseSession true and a handle remembered with the same flags, side, host,
        // store and certificate, both blocks are skipped and the old handle is kept. Any mismatch
        // disposes the handle, so the next block acquires a new one.
        if (reuseSession && credHandle != (null))
        {
          if (!credHandle.Matches(credentialFlags, isClient, validateCertificate, isDefault, sslProtocol, hostName
             , sslCertStore, pHandle))
          {
            credHandle.Dispose();
            credHandle = (null);
          }
        }
        if (!reuseSession || credHandle == (null))
        {
          try
          {
            SecHandle phCredential = (null);
            // Without reuse, any existing handle is disposed before acquisition so that a replaced
            // handle is not leaked.
            if (credHandle != (null))
            {
              credHandle.Dispose();
              credHandle = (null);
            }
            phCredential = CertLib.AcquireCredentials(credentialFlags, isClient, validateCertificate, isDefault, sslProtocol, hostName
               , sslCertStore, pHandle, (SecHandle)null);
            credHandle = new CredentialHandle(phCredential);
            // Remembering the parameters lets the next StartHandshake decide with Matches whether
            // this handle can be reused.
            credHandle.Remember(credentialFlags, isClient, validateCertificate, isDefault, sslProtocol, hostName
               , sslCertStore, pHandle);
          }
          catch (NSSystemException nse)
          {
            // Acquisition failures get code 273 and are then wrapped again by the outer catch.
            throw new CodedException(nse, 273, nse.Message);
          }
        }

        // start the handshake
        if (isClient)
        {
          mySocket.FireSSLStatus("Starting secure channel handshake.");
          // Only the client speaks first; a server stays in handshake mode until the client's
          // token arrives through AppendReceivedData.
          GetRequest();
        }

        // Handshake bytes are processed from the current end of the buffer, after any plaintext
        // the host has not read.
        framebase = frame;
      }
      catch (Exception ex)
      {
        throw new CodedException(ex);
      }
    }

    /// <summary>
    /// Indicates whether data is ready for the host
    /// </summary>
    public bool HasDecryptedData()
    {
      // With an open session only the decrypted prefix counts. During a handshake nothing is
      // readable. With no session, every buffered byte is passed through as it is.
      if (haveData)
      {
        return framebase > 0;
      }
      else if (isReading)
      {
        return false;
      }
      return frame > 0;
    }

    /// <summary>
    /// Copies received data to the host, dequeuing the data
    /// from our buffer
    /// </summary>
    public int ReadDecrypted(byte[] buffer, int index, int len)
    {
      // the amount to return, max
      len = Math.Min(buffer.Length - index, len);

      // Example: frame 10, framebase 6, a 50-byte buffer at index 0 and len 100 give len
      // min(50,100)=50, then min(6,50)=6. Six bytes are copied, four are shifted down, and frame
      // becomes 4 and framebase 0.
      if (haveData)
        len = Math.Min(framebase, len);
      else
        len = Math.Min(frame, len);

      Array.Copy(cframe, 0, buffer, index, len);

      // Shifts the unread rest to the start, so that framebase and frame stay offsets from index
      // 0.
      Array.Copy(cframe, len, cframe, 0, frame - len);
      frame -= len;

      if (haveData)
        framebase -= len;

      // Once the peer has closed and the last byte has been read, this side's close token is sent
      // and the transport is told the channel is closed.
      if (sessionClosed && frame == 0)
      {
        AbortSession();
        cpipe.OnChannelClosed(true);
      }

      return len;
    }

    /// <summary>
    /// Puts encrypted data that was read from the network
    /// into our buffer and processes it
    /// </summary>
    public void AppendReceivedData(byte[] buffer, int index, int len)
    {
      // Precondition: frame + len must not exceed the 65536-byte buffer, or Array.Copy throws.
      // frame itself is advanced only inside ProcessReceived, after the copy.
      lock (receiveLock)
      {
        // add to our buffer
        Array.Copy(buffer, index, cframe, this.frame, len);
        ProcessReceived(len);
      }
    }

    /// <summary>
    /// Handles newly appended bytes. A zero count marks a disconnect. Otherwise records are
    /// processed one at a time until a step needs more data; then plaintext is offered to the
    /// transport and any pending renegotiation or close is acted on.
    /// </summary>
    private void ProcessReceived(int nBytes)
    {
      string status;

      if (nBytes == 0)
      {
        if (isReading)
        {
          status = "Remote end disconnected during SSL handshake.";
          mySocket.FireSSLStatus(status);
          isReading = false;
        }
      }
      else
      {
        frame += nBytes;
        if (isReading)
        {
          mySocket.FireSSLStatus("Receiving " + nBytes + " bytes of handshake data.");
        }

        // Example: if a handshake finishes with 30 trailing bytes, ProcessHandshake returns true
        // and the loop calls DecryptReceived for them in the same pass.
        bool keepgoing = (haveData || isReading);
        while (keepgoing)
        {
          // A server has no first token to send, so it just switches to handshake mode and lets
          // ProcessHandshake handle the client's bytes that are already buffered.
          if (forceRenegotiate && !isClient)
          {
            isReading = true;
            forceRenegotiate = false;
          }

          if (isReading)
          {
            keepgoing = ProcessHandshake();
          }
          else if (haveData)
          {
            keepgoing = DecryptReceived();
          }
        }
      }

      // A client must send a new hello itself; this runs after the loop, so the request is acted
      // on only once all buffered records have been processed.
      if (forceRenegotiate)
      {
        if (isClient)
        {
          GetRequest();
        }
        isReading = true;
        forceRenegotiate = false;
      }

      // The transport returns how many bytes it consumed, and the rest stay buffered. Example:
      // framebase 8, frame 12, OnDecryptedData takes 5, leaving framebase 3 and frame 7, with the
      // 7 bytes from index 5 moved to the front.
      if (isReading == false)
      {
        int nUsed;
        if (haveData)
        {
          nUsed = framebase;
        }
        else
        {
          nUsed = frame;
        }
        nUsed = cpipe.OnDecryptedData(cframe, 0, nUsed);
        if (haveData)
        {
          framebase -= nUsed;
        }
        frame -= nUsed;

        Array.Copy(cframe, nUsed, cframe, 0, frame);
      }

      // This path sends no close token; DecryptReceived already sent one when the peer's close
      // arrived while keys existed.
      if (sessionClosed && frame == 0)
      {
        cpipe.OnChannelClosed(true);
      }
    }

    /// <summary>
    /// Encrypts and sends data.
    /// </summary>
    public void WriteEncrypted(byte[] buffer, int index, int len, int dataType)
    {
      lock (sendLock)
      {
        ThrowPendingError();
        // Writes are refused while any handshake is in progress, including a renegotiation.
        if (isReading)
          throw new SocketException(10035);

        if (haveSecret)
        {
          // Example: len 40000 with eMaxPlain 16384 is sent as three records carrying 16384, 16384
          // and 7232 plaintext bytes.
          while (len > 0)
          {
            // Encrypt data in chunks of at most eMaxPlain bytes
            int nValid = Math.Min(len, eMaxPlain);
            // The plaintext goes after room for the header, so Encrypt can fill in the header and
            // trailer in place; esr is the full record length written to the network.
            Array.Copy(buffer, index, eMaxEncrypt, eTotalHeaderSize, nValid);

            int esr = 0;
            try
            {
              esr = SSLSockFilter.Encrypt(eMaxEncrypt, eTotalHeaderSize, eTrailerSize, nValid, credHandleHandle);
            }
            catch (NSSystemException ex)
            {
              throw new CodedException(ex, 283, ex.Message);
            }

            cpipe.WriteToNetwork(eMaxEncrypt, 0, esr, 1, nValid);

            // dataType 2 passes a copy of the chunk's plaintext to OnDataSent, 3 passes null, and
            // other types report nothing.
            if (dataType == 2)
            {
              byte[] localEncrypted = new byte[len];
              Array.Copy(buffer, index, localEncrypted, 0, nValid);
              cpipe.OnDataSent(localEncrypted);
            }
            else if (dataType == 3)
            {
              cpipe.OnDataSent(null);
            }

            len -= nValid;
            index += nValid;
          }
        }
        else
        {// no secret yet.
          // Before keys exist, data is written unchanged with the caller's dataType.
          cpipe.WriteToNetwork(buffer, index, len, dataType, len);
        }
      }
    }

    /// <summary>
    /// Creates the first handshake token and sends it
    /// </summary>
    private void GetRequest()
    {
      SecBuffer oBuf = new SecBuffer();
      uint sspFlags = 0;
      ulong ts = 0;
      uint contextReq = RTContextReq;

      // No input token is given, so the call produces the first handshake message and creates the
      // context into credHandleHandle.
      int rc = SSLSockFilter.InitalizeSecurityContext(credHandle.GetHandle(), targetName, contextReq, ref sspFlags, ref ts, ref credHandleHandle, ref oBuf);
      // A token is sent and handshake mode entered only for a continue status with a non-empty
      // token; any other status sends nothing and leaves isReading as it was.
      if (rc == SEC_I_CONTINUE_NEEDED && oBuf.cbBuffer != 0 && SSLSockFilter.GetPVBuffer(oBuf) != IntPtr.Zero)
      {
        try
        {
          if (mySocket != null)
          {
            mySocket.FireSSLStatus("Sending " + oBuf.cbBuffer + " bytes of handshake data.");
          }
          SendHandshakeToServer(oBuf);
          isReading = true;
        }
        finally
        {
          // The token buffer is freed even if sending throws.
          SSLSockFilter.FreeContextBuffer(oBuf);
        }
      }
    }

    /// <summary>
    /// Runs one handshake step on the bytes between framebase and frame. Returns true when the
    /// caller should call again at once, because more bytes are buffered or credentials were
    /// requested. Returns false when it must wait for data, or when the handshake failed or was
    /// rejected.
    /// </summary>
    private bool ProcessHandshake()
    {
      SecBuffer[] paBufs = new SecBuffer[2];

      SecBuffer oBuf = new SecBuffer();
      uint contextReq = RTContextReq;
      uint sspFlags = 0;
      ulong ts = 0;
      int stateInitCtx = 0;
      bool isServer = !isClient;
      string tmpString = isServer ? "client" : "server";
      string errorString;
      IntPtr hCert;

      if (isServer && validateCertificate)
      {
        // A server that validates certificates asks the client for one.
        contextReq |= ASC_REQ_MUTUAL_AUTH;
      }

      // Accept or init...
      stateInitCtx = SSLSockFilter.GetSecurityContext(cframe, paBufs, contextReq, credHandle.GetHandle(), isServer, frame, framebase,
       ref oBuf, ref credHandleHandle, ref sspFlags, ref ts);

      // A token is sent for success, for continue and for failures flagged with extended error, so
      // that on those failures the peer also gets this side's error message.
      if (stateInitCtx == SEC_E_OK || stateInitCtx == SEC_I_CONTINUE_NEEDED
         || (stateInitCtx < 0 && ((sspFlags & ISC_RET_EXTENDED_ERROR) != 0)))
      {
        // Send response to the peer if there is one.
        if (oBuf.cbBuffer != 0 && SSLSockFilter.GetPVBuffer(oBuf) != IntPtr.Zero)
        {
          try
          {
            mySocket.FireSSLStatus("Sending " + oBuf.cbBuffer + " bytes of handshake data.");
            SendHandshakeToServer(oBuf);
          }
          finally
          {
            SSLSockFilter.FreeContextBuffer(oBuf);
          }
        }
      }

      // wait for more data
      if (stateInitCtx == SEC_E_INCOMPLETE_MESSAGE)
      {
        return false;
      }

      // Any other negative status ends the handshake: the owner is told through CompleteHandshake
      // and the session is shut down.
      if (stateInitCtx < 0)
      {
        errorString = string.Format("Error during handshake: {0}", NSSystem.FormatMessage(stateInitCtx));
        isReading = false;
        CompleteHandshake(new CodedException(276, errorString));
        Cleanup();
        return false;
      }

      // Move any "extra" bytes to the front
      frame = framebase;
      SSLSockFilter.SaveExtra(cframe, paBufs, ref frame);

      if (stateInitCtx == SEC_E_OK)
      {
        // A client always checks the server's certificate; a server checks the client's only when
        // validateCertificate is set.
        if (!isServer || validateCertificate)
        {
          hCert = IntPtr.Zero;
          string statusText = null, subject64 = null, issuer64 = null, chainBase64 = null;
          try
          {
            int status = SSLSockFilter.QueryContextAttributes(credHandleHandle, ref hCert);
            // ReportError notifies without throwing, so a failed lookup still reaches the trust
            // event, with a nonzero status and oTrusted false.
            if (status != 0)
            {
              errorString = "Can't find " + tmpString + " certificate. Error " + status.ToString("X8");
              mySocket.FireSSLStatus(errorString);
              ReportError(new CodedException(280, errorString));
            }
            else
            {
              // A server passes an empty name and usage 1; a client passes the target name and
              // usage 2.
              status = VerifyCertificate(hCert, isServer ? "" : targetName,
                 (uint)(isServer ? 1 : 2), ref statusText, ref subject64, ref issuer64, ref chainBase64);
              if (status != 0)
              {
                errorString = "Error verifying " + tmpString + " certificate: " + status.ToString("X8");
                mySocket.FireSSLStatus(errorString);
                ReportError(new CodedException(280, errorString));
              }
            }

            // oTrusted[0] starts true only when verification returned 0, and the event handler may
            // change it, so a handler can accept a failed certificate or reject a good one.
            bool[] oTrusted = new bool[] { (status == 0) };
            mySocket.FireSSLServerAuthentication(ByteSegments.Latin1Bytes(chainBase64), subject64, issuer64, statusText, oTrusted);
            if (oTrusted[0] != (true))
            {
              mySocket.FireSSLStatus(tmpString + " certificate verification failed. Aborting connection...");
              SystemException oEx = new SystemException(tmpString + " certificate verification failed. Connection aborted.");
              CompleteHandshake(oEx);
              return false;
            }
          }
          finally
          {
            if (hCert != IntPtr.Zero)
            {
              // The certificate context is freed whether verification passed, failed or threw.
              WinSSL.CertFreeCertificateContext(hCert);
            }
          }
        }
        // move into data processing phase now. 
        isReading = false;
        haveData = haveSecret = true;
        mySocket.FireSSLStatus(FormatNegotiatedSSLParams());
        // Stream sizes are read before CompleteHandshake tells the host the session is ready,
        // because WriteEncrypted lays out records by them.
        ReadStreamSizes();
        CompleteHandshake(null);
      }

      // Client may need to do it all over again...
      if (stateInitCtx == SEC_I_INCOMPLETE_CREDENTIALS)
      {
        // Returning true makes ProcessReceived call ProcessHandshake again without waiting for new
        // network data.
        mySocket.FireSSLStatus("Client certificate requested from server.");

        return true;
      }

      // After success this is true when application data followed the final handshake message, so
      // the loop moves on to DecryptReceived.
      return frame > framebase;
    }

    /// <summary>
    /// Converts the certificate's DER encoding to a PEM block labelled CERTIFICATE; an empty
    /// encoding throws, so no empty block is added to the chain text.
    /// </summary>
    private string FormatCertificatePem(IntPtr pcCert)
    {
      byte[] buffer = CertLib.GetDEREncoded(pcCert);
      if (buffer == (null) || buffer.Length == 0)
      {
        throw new Exception();
      }
      byte[] array = ByteSegments.ToPem(ByteSegments.CopyOf(buffer), "CERTIFICATE");
      return ByteSegments.Latin1String(array);
    }

    /// <summary>
    /// Decrypts one record from cframe between framebase and frame. LocateData then moves both
    /// offsets, and the result is true while the session is open and undecrypted bytes remain.
    /// </summary>
    private bool DecryptReceived()
    {
      SecBuffer[] aBufs = new SecBuffer[4];

      int scRet = SSLSockFilter.DecryptData(aBufs, credHandleHandle, cframe, framebase, frame);

      // A partial record stays buffered, untouched, until more bytes arrive.
      if (scRet == SEC_E_INCOMPLETE_MESSAGE)
        return false;

      if (isWindowsXP || forceAlertCheck)
      {
        // on these platforms, the function does not return SEC_I_CONTEXT_EXPIRED as expected.
        if (scRet == SEC_E_OK)
        {
          // an empty data buffer means the record was not application data.
          for (int i = 1; i < aBufs.Length; i++)
          {
            // Example: a record at framebase whose first byte is 21 and that decrypts to an empty
            // data buffer is handled as the peer's close.
            if (aBufs[i].BufferType == SECBUFFER_DATA && aBufs[i].cbBuffer == 0)
            {
              if (cframe[framebase] == TLS_ALERT)
              {
                // the record was an alert. Treat it as end of session.
                scRet = SEC_I_CONTEXT_EXPIRED;
              }

              break;
            }
          }
        }
      }

      switch (scRet)
      {
        case SEC_I_CONTEXT_EXPIRED:   // received shutdown message
          sessionClosed = true;
          haveData = false;
          mySocket.FireSSLStatus("Remote end signaled end of session.");
          if (haveSecret)
          {
            // Answers the peer's close with this side's own close token, only while keys exist.
            AbortSession();
          }
          break;
        case SEC_I_RENEGOTIATE:   // need to handshake again
          if (renegotiate)
          {
            // The handshake restart happens in ProcessReceived, after this record has been removed
            // from the buffer.
            forceRenegotiate = true;
          }
          else
          {
            mySocket.FireSSLStatus("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
            // The alert is sent at warning level and the session carries on with the current keys.
            SendAlert(false, 100);  // warning level, no_renegotiation
          }
          break;
        default:
          if (scRet != SEC_E_OK)
          {
            // Only when renegotiation is disabled is the session shut down before the error is
            // thrown; either way the exception leaves through ProcessReceived and
            // AppendReceivedData.
            if (!renegotiate)
              Cleanup();
            string errorString = "Error decrypting data: " + NSSystem.FormatMessage(scRet);
            throw new CodedException(284, errorString);
          }
          break;
      }
      // Runs for close and renegotiate as well as success, so the record is removed from the
      // buffer in every case that does not throw.
      SSLSockFilter.LocateData(cframe, aBufs, ref framebase, ref frame);
      return haveData && frame > framebase;
    }

    /// <summary>
    /// Builds the certificate's chain, checks it against the chain policy and returns the policy's
    /// error code, with 0 meaning accepted; it also fills the texts for the trust event. Failures
    /// to build or check the chain throw through RaiseError instead of returning.
    /// </summary>
    private int VerifyCertificate(IntPtr hCert, string serverName, uint usage, ref string statusText, ref string subject, ref string issuer, ref string chainBase64)
    {
      IntPtr chainContextPtr = IntPtr.Zero;
      chainBase64 = "";
      int error = 0;
      subject = CertLib.GetSubject(hCert);
      issuer = CertLib.GetIssuer(hCert);
      try
      {
        try
        {
          chainContextPtr = CertMgrLib.GetChainContext(hCert, certRevocationCheck);
        }
        catch (NSSystemException cmle)
        {
          error = 274;
          RaiseError(new CodedException(cmle));
          return error;
        }
        CERT_CHAIN_POLICY_STATUS status = new CERT_CHAIN_POLICY_STATUS();
        if (!SSLSockFilter.VerifyCertificateChainPolicy(serverName, chainContextPtr, usage, validationMode, ref status))
        {
          error = 275;
          string errorMsg = "Cannot verify certificate chain: " + NSSystem.FormatLastError();
          RaiseError(new CodedException(275, errorMsg));
          return error;
        }
        error = (int)status.dwError;
        // Example: CERT_E_EXPIRED when checking example.com gives "example.com [800B0101] A
        // required certificate is not within its validity period."; a server, which passes an
        // empty name, gets " [800B0101] ..." instead, and status 0 gives just "OK".
        statusText = serverName + " [" + status.dwError.ToString("X8") + "] ";
        switch (status.dwError)
        {
          case NO_ERROR:
            statusText = "OK";
            break;
          case CERT_E_EXPIRED:
            statusText += "A required certificate is not within its validity period.";
            break;
          case CERT_E_VALIDITYPERIODNESTING:
            statusText += "The validity periods of the certification chain do not nest correctly.";
            break;
          case CERT_E_ROLE:
            statusText += "A certificate that can only be used as an end-entity is being used as a CA or visa versa.";
            break;
          case CERT_E_PURPOSE:
            statusText += "A certificate is being used for a non permitted purpose.";
            break;
          case CERT_E_UNTRUSTEDROOT:
            statusText += "A certification chain processed correctly but terminated in a root certificate not trusted by the trust provider.";
            break;
          case CERT_E_CHAINING:
            statusText += "A chain of certificates was not correctly created.";
            break;
          case CERT_E_REVOKED:
            statusText += "A certificate in the chain has been explicitly revoked by its issuer.";
            break;
          case CERT_E_UNTRUSTEDTESTROOT:
            statusText += "The root certificate is a testing certificate and policy settings disallow test certificates.";
            break;
          case CERT_E_REVOCATION_FAILURE:
            statusText += "The revocation process could not continue. The certificates could not be checked.";
            break;
          case CERT_E_CN_NO_MATCH:
            statusText += "The certificate's CN name does not match the passed value.";
            break;
          case CERT_E_WRONG_USAGE:
            statusText += "The certificate is not valid for the requested usage.";
            break;
          case TRUST_E_CERT_SIGNATURE:
            statusText += "The signature of the certificate cannot be verified.";
            break;
          case TRUST_E_BASIC_CONSTRAINTS:
            statusText += "The certificate's basic constraints are invalid or missing.";
            break;
          case CRYPT_E_REVOKED:
            statusText += "The certificate or signature has been revoked.";
            break;
          case CRYPT_E_REVOCATION_OFFLINE:
            statusText += "Since the revocation server was offline, the called function was not able to complete the revocation check.";
            break;
          default:
            statusText += "(unknown status code)";
            break;
        }
        // With returnTree set, every certificate of every simple chain is added in chain order,
        // joined by CRLF; otherwise only the peer's own certificate is returned.
        if (returnTree && chainContextPtr != (IntPtr.Zero))
        {
          IntPtr pChainPara = CertMgrLib.GetChain(chainContextPtr);
          int pChainCount = CertMgrLib.GetChainCount(chainContextPtr);
          for (int i = 0; i < pChainCount; i++)
          {
            IntPtr pChainElement = CertMgrLib.GetChainElem(pChainPara);
            int numChainElems = CertMgrLib.GetChainElemCount(pChainPara);

            // The inner loop also stops early at an element that has no certificate context.
            for (int j = 0; j < numChainElems && CertMgrLib.GetCertContext(pChainElement) != (IntPtr.Zero); j++)
            {
              IntPtr pContext = CertMgrLib.GetCertContext(pChainElement);
              if (chainBase64.Length > 0)
              {
                chainBase64 += "\r\n";
              }
              chainBase64 += FormatCertificatePem(pContext);
              pChainElement = CertMgrLib.GetNextChainElem(pChainElement);
            }
            pChainPara = CertMgrLib.GetNextChain(pChainPara);
          }
        }
        else
        {
          chainBase64 = FormatCertificatePem(hCert);
        }
      }
      finally
      {
        // The chain is freed even when PEM conversion throws.
        if (chainContextPtr != (IntPtr.Zero))
        {
          WinSSL.CertFreeCertificateChain(chainContextPtr);
        }
      }
      return error;
    }

    /// <summary>
    /// Example: header 5, maximum message 16384 and trailer 36 give a 16425-byte record buffer and
    /// 16384-byte write chunks.
    /// </summary>
    private void ReadStreamSizes()
    {
      SecPkgContext_StreamSizes streamSizes = new SecPkgContext_StreamSizes();
      int status = SSLSockFilter.QueryContextAttributes(credHandleHandle, ref streamSizes);

      if (status != 0)
      {
        // RaiseError throws, so a failed query leaves ProcessHandshake with an exception before
        // CompleteHandshake runs.
        RaiseError(new SystemException("Could not retrieve needed SSL parameters from the system: 0x" + status.ToString("x")));
      }
      else
      {
        eTotalHeaderSize = streamSizes.cbHeader;
        eMaxPlain = streamSizes.cbMaximumMessage;
        eTrailerSize = streamSizes.cbTrailer;
        try
        {
          eMaxEncrypt = new byte[eTotalHeaderSize + eMaxPlain + eTrailerSize];
        }
        catch (SystemException e)
        {
          RaiseError(e);
        }
      }
    }

    /// <summary>
    /// Wraps any exception as a CodedException, notifies the transport and, when the owner is a
    /// ClientContext, fires its error event with the code and the original message; it does not
    /// throw the error.
    /// </summary>
    private void ReportError(Exception e)
    {
      CodedException te;
      if (e is CodedException)
      {
        te = (CodedException)e;
      }
      else
      {
        te = new CodedException(e);
      }

      if (cpipe != (null))
      {
        cpipe.OnChannelError(te);
      }

      if (mySocket != (null))
      {
        ClientContext host = mySocket as ClientContext;
        if (host != (null))
          host.FireError(te.GetCode(), e.Message);
      }
    }

    /// <summary>
    /// Sends a handshake token to the peer through the transport.
    /// </summary>
    private void SendHandshakeToServer(SecBuffer oBuf)
    {
      // Copies the native token into a managed array and writes it with type 1; with no transport,
      // the token is dropped.
      byte[] oh = SSLSockFilter.GetBuffer(oBuf);
      if (cpipe != (null))
        cpipe.WriteToNetwork(oh, 0, oh.Length, 1, oh.Length);
    }

    private void Close()
    {
      // Clearing the handle makes a repeated call do nothing.
      if (credHandleHandle != (null))
      {
        WinSSL.DeleteSecurityContext(credHandleHandle);
        credHandleHandle = (null);
      }
    }

    /// <summary>
    /// Sends this side's close message: a control token is applied to the context, then a context
    /// call produces the message, which is sent if it is non-empty. haveSecret is cleared
    /// afterwards, so the close goes out at most once; if applying the control token fails, nothing
    /// is sent and haveSecret stays set.
    /// </summary>
    private void AbortSession()
    {
      if (haveSecret)
      {
        SecBuffer oBuf = new SecBuffer();
        uint sspFlags = 0;
        ulong ts = 0;

        if (SSLSockFilter.ApplyControlToken(ref oBuf, ref credHandleHandle) < 0)
        {
          return;
        }

        uint contextReq = RTContextReq;
        int rc = SSLSockFilter.InitalizeSecurityContext(credHandle.GetHandle(), targetName, contextReq, ref sspFlags, ref ts, ref credHandleHandle, ref oBuf);

        if (rc >= 0)
        {
          if (SSLSockFilter.GetPVBuffer(oBuf) != IntPtr.Zero && oBuf.cbBuffer != 0)
          {
            try
            {
              SendHandshakeToServer(oBuf);
            }
            finally
            {
              SSLSockFilter.FreeContextBuffer(oBuf);
            }
          }
        }
        haveSecret = false;
      }
    }

    /// <summary>
    /// Sends the shutdown token, reporting any failure
    /// </summary>
    public void Shutdown()
    {
      // Errors are reported through ReportException instead of propagating, so Cleanup goes on to
      // notify the owner.
      try
      {
        AbortSession();
      }
      catch (Exception ex)
      {
        ReportException(ex);
      }
    }

    /// <summary>
    /// Shuts down the session and notifies the owner
    /// </summary>
    private void Cleanup()
    {
      // Always sends the close first, then calls OnChannelCleanup on the owner if it implements
      // ISslSettings.
      Shutdown();
      ISslSettings oSSL;
      if (mySocket != (null))
      {
        oSSL = mySocket as ISslSettings;
        if (oSSL != (null))
          oSSL.OnChannelCleanup();
      }
    }

    /// <summary>
    /// Builds an alert message and sends it to the peer
    /// </summary>
    private void SendAlert(bool isFatal, int alertCode)
    {
      SecBuffer oBuf;
      oBuf = new SecBuffer();
      uint contextReq = RTContextReq;
      // The server flag is true when this side is not the client. A failed build throws; a built
      // alert is sent the same way as a handshake token.
      int rc = SSLSockFilter.BuildAlertMessage(ref oBuf, credHandle.GetHandle(), credHandleHandle, contextReq, !isClient, isFatal, (uint)alertCode);
      if (rc < 0)
      {
        throw new CodedException(string.Format("Error during build alert message: {0}", NSSystem.FormatMessage(rc)));
      }
      if (SSLSockFilter.GetPVBuffer(oBuf) != IntPtr.Zero && oBuf.cbBuffer != 0)
      {
        try
        {
          SendHandshakeToServer(oBuf);
        }
        finally
        {
          SSLSockFilter.FreeContextBuffer(oBuf);
        }
      }
    }

    /// <summary>
    /// Returns a string representing the negotiated SSL parameters.
    /// </summary>
    private string FormatNegotiatedSSLParams()
    {
      SecPkgContext_ConnectionInfo ci = new SecPkgContext_ConnectionInfo();
      string data;
      string output;
      // Unknown protocols are shown as 8 hex digits and unknown algorithms as 4. A result could
      // read "Negotiated SSL parameters: Protocol: TLS1.2 Cipher: AES Cipher strength: 256 Hash:
      // SHA384 Hash strength: 384 Key exchange: ECDH Ephemeral RSA Key exchange strength: 256".
      int status = SSLSockFilter.QueryContextAttributes(credHandleHandle, ref ci);
      if (status != 0)
      {
        output = "Connection info not available.";
      }
      else
      {
        data = "Negotiated SSL parameters:";
        data += " Protocol: ";
        // Each protocol has a server flag and a client flag, and both map to the same name.
        switch (ci.dwProtocol)
        {
          case SP_PROT_PCT1_CLIENT:
          case SP_PROT_PCT1_SERVER:
            data += "PCT1";
            break;
          case SP_PROT_SSL2_CLIENT:
          case SP_PROT_SSL2_SERVER:
            data += "SSL2";
            break;
          case SP_PROT_SSL3_CLIENT:
          case SP_PROT_SSL3_SERVER:
            data += "SSL3";
            break;
          case SP_PROT_TLS1_0_CLIENT:
          case SP_PROT_TLS1_0_SERVER:
            data += "TLS1";
            break;
          case SP_PROT_TLS1_1_CLIENT:
          case SP_PROT_TLS1_1_SERVER:
            data += "TLS1.1";
            break;
          case SP_PROT_TLS1_2_CLIENT:
          case SP_PROT_TLS1_2_SERVER:
            data += "TLS1.2";
            break;
          default:
            data += ci.dwProtocol.ToString("X8");
            break;
        }
        data += " Cipher: ";
        switch (ci.aiCipher)
        {
          case CALG_DES:
          case CALG_CYLINK_MEK:
            data += "DES";
            break;
          case CALG_RC2:
            data += "RC2";
            break;
          case CALG_3DES:
            data += "Triple DES";
            break;
          case CALG_SKIPJACK:
            data += "Skipjack";
            break;
          case CALG_AES_128:
          case CALG_AES_192:
          case CALG_AES_256:
          case CALG_AES:
            data += "AES";
            break;
          case CALG_RC4:
            data += "RC4";
            break;
          default:
            data += ci.aiCipher.ToString("X4");
            break;
        }
        data += " Cipher strength: " + ci.dwCipherStrength;
        data += " Hash: ";
        switch (ci.aiHash)
        {
          case CALG_MD5:
            data += "MD5";
            break;
          case CALG_SHA:
            data += "SHA";
            break;
          case CALG_SHA_256:
            data += "SHA256";
            break;
          case CALG_SHA_384:
            data += "SHA384";
            break;
          case CALG_SHA_512:
            data += "SHA512";
            break;
          default:
            data += ci.aiHash.ToString("X4");
            break;
        }
        data += " Hash strength: " + ci.dwHashStrength;
        data += " Key exchange: ";
        switch (ci.aiExch)
        {
          case CALG_RSA_KEYX:
          case CALG_RSA_SIGN:
            data += "RSA";
            break;
          case CALG_DH_EPHEM:
            data += "DH Ephemeral";
            break;
          case CALG_KEA_KEYX:
            data += "KEA";
            break;
          case ECDH_EPHEM_RSA:
            data += "ECDH Ephemeral RSA";
            break;
          default:
            data += ci.aiExch.ToString("X4");
            break;
        }
        data += " Key exchange strength: " + ci.dwExchStrength;

        output = data;
      }

      return output;
    }

    private void RaiseError(Exception e)
    {
      // throw e resets the exception's stack trace to this method; callers rely on this method
      // never returning.
      throw e;
    }

    /// <summary>
    /// Reports the end of the handshake, successful or not, to the owner
    /// </summary>
    private void CompleteHandshake(Exception e)
    {
      // Reports any failure, then tells the owner (null meaning success) and finally the
      // transport, in that order for both outcomes.
      CodedException te = null;
      ISslSettings oSSL;
      if (e != null)
      {
        if (e is CodedException)
        {
          te = (CodedException)e;
        }
        else
        {
          te = new CodedException(e);
        }
        ReportException(te);
      }

      if (mySocket != (null))
      {
        oSSL = mySocket as ISslSettings;
        if (oSSL != (null))
          oSSL.OnHandshakeResult(te);
      }

      if (cpipe != (null))
      {
        cpipe.OnHandshakeFinished();
      }
    }

    // Constants

    private const uint RTContextReq = 0x0000C11C;
    private const uint ASC_REQ_MUTUAL_AUTH = 0x00000002;
    private const uint ISC_RET_EXTENDED_ERROR = 0x00004000;

    private const int SEC_E_OK = 0;
    private const int SEC_I_CONTINUE_NEEDED = 0x00090312;
    private const int SEC_I_CONTEXT_EXPIRED = 0x00090317;
    private const int SEC_I_INCOMPLETE_CREDENTIALS = 0x00090320;
    private const int SEC_I_RENEGOTIATE = 0x00090321;
    /// <summary>
    /// unchecked is needed because the hex value exceeds int.MaxValue; as a negative int it also
    /// passes the &lt; 0 error checks.
    /// </summary>
    private const int SEC_E_INCOMPLETE_MESSAGE = unchecked((int)0x80090318);

    private const uint SECBUFFER_DATA = 1;

    /// <summary>
    /// TLS record content type of an alert
    /// </summary>
    private const int TLS_ALERT = 21;

    // Certificate chain policy status codes
    private const uint NO_ERROR = 0;
    /// <summary>
    /// Declared uint so the switch in VerifyCertificate can compare them with the policy status's
    /// dwError.
    /// </summary>
    private const uint CERT_E_EXPIRED = 0x800B0101;
    private const uint CERT_E_VALIDITYPERIODNESTING = 0x800B0102;
    private const uint CERT_E_ROLE = 0x800B0103;
    private const uint CERT_E_PURPOSE = 0x800B0106;
    private const uint CERT_E_UNTRUSTEDROOT = 0x800B0109;
    private const uint CERT_E_CHAINING = 0x800B010A;
    private const uint CERT_E_REVOKED = 0x800B010C;
    private const uint CERT_E_UNTRUSTEDTESTROOT = 0x800B010D;
    private const uint CERT_E_REVOCATION_FAILURE = 0x800B010E;
    private const uint CERT_E_CN_NO_MATCH = 0x800B010F;
    private const uint CERT_E_WRONG_USAGE = 0x800B0110;
    private const uint TRUST_E_CERT_SIGNATURE = 0x80096004;
    private const uint TRUST_E_BASIC_CONSTRAINTS = 0x80096019;
    private const uint CRYPT_E_REVOKED = 0x80092010;
    private const uint CRYPT_E_REVOCATION_OFFLINE = 0x80092013;

    /// <summary>
    /// PCT 1.0 negotiated session
    /// </summary>
    private const int SP_PROT_PCT1_SERVER = 0x00000001;
    private const int SP_PROT_PCT1_CLIENT = 0x00000002;

    /// <summary>
    /// SSL 2.0 negotiated session
    /// </summary>
    private const int SP_PROT_SSL2_SERVER = 0x00000004;
    private const int SP_PROT_SSL2_CLIENT = 0x00000008;

    /// <summary>
    /// SSL 3.0 negotiated session
    /// </summary>
    private const int SP_PROT_SSL3_SERVER = 0x00000010;
    private const int SP_PROT_SSL3_CLIENT = 0x00000020;

    /// <summary>
    /// TLS 1.0 negotiated session
    /// </summary>
    private const int SP_PROT_TLS1_0_SERVER = 0x00000040;
    private const int SP_PROT_TLS1_0_CLIENT = 0x00000080;

    /// <summary>
    /// TLS 1.1 negotiated session
    /// </summary>
    private const int SP_PROT_TLS1_1_SERVER = 0x00000100;
    private const int SP_PROT_TLS1_1_CLIENT = 0x00000200;

    /// <summary>
    /// TLS 1.2 negotiated session
    /// </summary>
    private const int SP_PROT_TLS1_2_SERVER = 0x00000400;
    private const int SP_PROT_TLS1_2_CLIENT = 0x00000800;

    // SSL Cipher Suite Identifiers
    private const int CALG_DES = (0x00006601);
    private const int CALG_RC2 = (0x00006602);
    private const int CALG_3DES = (0x00006603);
    private const int CALG_SKIPJACK = (0x0000660a);
    private const int CALG_CYLINK_MEK = (0x0000660c);
    private const int CALG_AES_128 = (0x0000660e);
    private const int CALG_AES_192 = (0x0000660f);
    private const int CALG_AES_256 = (0x00006610);
    private const int CALG_AES = (0x00006611);
    private const int CALG_RC4 = (0x00006801);

    private const int CALG_MD5 = (0x00008003);
    private const int CALG_SHA = (0x00008004);
    private const int CALG_SHA_256 = (0x0000800c);
    private const int CALG_SHA_384 = (0x0000800d);
    private const int CALG_SHA_512 = (0x0000800e);

    private const int CALG_RSA_KEYX = (0x0000a400);
    private const int CALG_RSA_SIGN = (0x00002400);
    private const int CALG_DH_EPHEM = (0x0000aa02);
    private const int CALG_KEA_KEYX = (0x0000aa04);
    private const int ECDH_EPHEM_RSA = (0x0000ae06);
  }
}
