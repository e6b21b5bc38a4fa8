/*
 * Event data carrying one TLS status message, read-only to handlers.
 */
using System;

namespace nsoftware.ValroNix {
  public class SnntpSSLStatusEventArgs : EventArgs {

    public string Message { get { return _Message; }}
    internal string Charset = null;
    internal string _Message = null;

    public SnntpSSLStatusEventArgs() {
    }
  }
}
