/*
 * Event data for one protocol trail entry: a direction code and the message text, both read-only.
 */
using System;

namespace nsoftware.ValroNix {
  public class SnntpPITrailEventArgs : EventArgs {

    public int Direction { get { return _Direction; }}
    internal string Charset = null;
    internal int _Direction = 0;

    public string Message { get { return _Message; }}
    internal string _Message = null;

    public SnntpPITrailEventArgs() {
    }
  }
}
