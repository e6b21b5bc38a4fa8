/*
 * Event data for one access-control entry: the mailbox, the user it applies to and that user's
 * rights string. Each is exposed read-only over an internal field.
 */
using System;

namespace nsoftware.ValroNix {
  public class SimapMailboxACLEventArgs : EventArgs {

    public string Mailbox { get { return _Mailbox; }}
    internal string Charset = null;
    internal string _Mailbox = null;

    public string User { get { return _User; }}
    internal string _User = null;

    public string Rights { get { return _Rights; }}
    internal string _Rights = null;

    public SimapMailboxACLEventArgs() {
    }
  }
}
