/*
 * Event data for one message of a list: its number, unique id and size, filled internally and
 * read-only to handlers.
 */
using System;

namespace nsoftware.ValroNix {
  public class SpopMessageListEventArgs : EventArgs {

    public int MessageNumber { get { return _MessageNumber; }}
    internal string Charset = null;
    internal int _MessageNumber = 0;

    public string MessageUID { get { return _MessageUID; }}
    internal string _MessageUID = null;

    public int MessageSize { get { return _MessageSize; }}
    internal int _MessageSize = 0;

    public SpopMessageListEventArgs() {
    }
  }
}
