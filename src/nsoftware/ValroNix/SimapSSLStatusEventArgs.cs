/*
 * Event data holding one SSL status message, read-only to subscribers and null until assigned
 * internally.
 */
using System;

namespace nsoftware.ValroNix {
  public class SimapSSLStatusEventArgs : EventArgs {

    public string Message { get { return _Message; }}
    internal string Charset = null;
    internal string _Message = null;

    public SimapSSLStatusEventArgs() {
    }
  }
}
