/*
 * Event data carrying one TLS status message for Ssmtp, read-only to handlers.
 */
using System;

namespace nsoftware.ValroNix {
  public class SsmtpSSLStatusEventArgs : EventArgs {

    public string Message { get { return _Message; }}
    internal string Charset = null;
    internal string _Message = null;

    public SsmtpSSLStatusEventArgs() {
    }
  }
}
