/*
 * Event data summarizing one message: identifier, subject, date, sender and flags as strings, plus
 * its size. Every value is read-only to subscribers and is set through internal fields.
 */
using System;

namespace nsoftware.ValroNix {
  public class SimapMessageInfoEventArgs : EventArgs {

    public string MessageId { get { return _MessageId; }}
    internal string Charset = null;
    internal string _MessageId = null;

    public string Subject { get { return _Subject; }}
    internal string _Subject = null;

    public string MessageDate { get { return _MessageDate; }}
    internal string _MessageDate = null;

    public string From { get { return _From; }}
    internal string _From = null;

    public string Flags { get { return _Flags; }}
    internal string _Flags = null;

    /// <summary>
    /// Size is a long, so sizes beyond the int range are kept. It stays 0 if never assigned.
    /// </summary>
    public long Size { get { return _Size; }}
    internal long _Size = 0;

    public SimapMessageInfoEventArgs() {
    }
  }
}
