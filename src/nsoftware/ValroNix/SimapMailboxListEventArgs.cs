/*
 * Event data for one listed mailbox, with its name, separator and flags as strings. The public
 * getters only read internal fields that the assembly fills.
 */
using System;

namespace nsoftware.ValroNix {
  public class SimapMailboxListEventArgs : EventArgs {

    public string Mailbox { get { return _Mailbox; }}
    internal string Charset = null;
    internal string _Mailbox = null;

    public string Separator { get { return _Separator; }}
    internal string _Separator = null;

    public string Flags { get { return _Flags; }}
    internal string _Flags = null;

    public SimapMailboxListEventArgs() {
    }
  }
}
