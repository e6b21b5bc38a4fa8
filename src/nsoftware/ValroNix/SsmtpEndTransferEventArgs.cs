/*
 * Event data for the end of a transfer, holding only its direction code.
 */
using System;

namespace nsoftware.ValroNix {
  public class SsmtpEndTransferEventArgs : EventArgs {

    public int Direction { get { return _Direction; }}
    internal string Charset = null;
    internal int _Direction = 0;

    public SsmtpEndTransferEventArgs() {
    }
  }
}
