/*
 * Event data for the start of a transfer, holding only its direction code.
 */
using System;

namespace nsoftware.ValroNix {
  public class SsmtpStartTransferEventArgs : EventArgs {

    public int Direction { get { return _Direction; }}
    internal string Charset = null;
    internal int _Direction = 0;

    public SsmtpStartTransferEventArgs() {
    }
  }
}
