/*
 * Event data for one search hit: the article number and its header string, both read-only.
 */
using System;

namespace nsoftware.ValroNix {
  public class SnntpGroupSearchEventArgs : EventArgs {

    public int ArticleNumber { get { return _ArticleNumber; }}
    internal string Charset = null;
    internal int _ArticleNumber = 0;

    public string Header { get { return _Header; }}
    internal string _Header = null;

    public SnntpGroupSearchEventArgs() {
    }
  }
}
