/*
 * Event data carrying one address, read-only to handlers.
 */
using System;

namespace nsoftware.ValroNix {
  public class SsmtpExpandEventArgs : EventArgs {

    public string Address { get { return _Address; }}
    internal string Charset = null;
    internal string _Address = null;

    public SsmtpExpandEventArgs() {
    }
  }
}
