/*
 * Event data for an error: a numeric code and a description, read-only to handlers; unset, they
 * read 0 and null.
 */
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
  public class SpopErrorEventArgs : EventArgs {

    public int ErrorCode { get { return _ErrorCode; }}
    internal string Charset = null;
    internal int _ErrorCode = 0;

    public string Description { get { return _Description; }}
    internal string _Description = null;

    public SpopErrorEventArgs() {
    }
  }
}
