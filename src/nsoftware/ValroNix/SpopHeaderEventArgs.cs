/*
 * Event data for one header field and its value, read-only to handlers.
 */
using System;

namespace nsoftware.ValroNix {
  public class SpopHeaderEventArgs : EventArgs {

    public string Field { get { return _Field; }}
    internal string Charset = null;
    internal string _Field = null;

    public string Value { get { return _Value; }}
    internal string _Value = null;

    public SpopHeaderEventArgs() {
    }
  }
}
