/*
 * Event data for one group of a group list: read-only properties over internal fields the
 * component fills before raising the event; unset numbers read 0 and unset strings read null.
 */
using System;

namespace nsoftware.ValroNix {
  public class SnntpGroupListEventArgs : EventArgs {

    public string Group { get { return _Group; }}
    internal string Charset = null;
    internal string _Group = null;

    public int FirstArticle { get { return _FirstArticle; }}
    internal int _FirstArticle = 0;

    public int LastArticle { get { return _LastArticle; }}
    internal int _LastArticle = 0;

    public bool CanPost { get { return _CanPost; }}
    internal bool _CanPost = false;

    public SnntpGroupListEventArgs() {
    }
  }
}
