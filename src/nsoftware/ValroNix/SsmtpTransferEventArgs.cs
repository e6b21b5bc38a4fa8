/*
 * Event data for transfer progress: direction, bytes transferred so far as a long, and percent
 * done, all read-only to handlers.
 */
using System;

namespace nsoftware.ValroNix {
  public class SsmtpTransferEventArgs : EventArgs {

    public int Direction { get { return _Direction; }}
    internal string Charset = null;
    internal int _Direction = 0;

    public long BytesTransferred { get { return _BytesTransferred; }}
    internal long _BytesTransferred = 0;

    public int PercentDone { get { return _PercentDone; }}
    internal int _PercentDone = 0;

    public SsmtpTransferEventArgs() {
    }
  }
}
