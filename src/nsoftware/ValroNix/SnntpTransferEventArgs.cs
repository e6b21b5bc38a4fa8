using System;

namespace nsoftware.ValroNix {
  public class SnntpTransferEventArgs : EventArgs {

    public int Direction { get { return _Direction; }}
    internal string Charset = null;
    internal int _Direction = 0;

    public long BytesTransferred { get { return _BytesTransferred; }}
    internal long _BytesTransferred = 0;

    public int PercentDone { get { return _PercentDone; }}
    internal int _PercentDone = 0;

    public byte[] TextB { get { return _TextB; }}
    internal byte[] _TextB = null;

    /// <summary>
    /// Text is decoded from the raw TextB bytes with Charset on every read.
    /// </summary>
    public string Text { get { return App.Exceptions.CertificateTextDecoder.ToText(this.TextB, this.Charset); }}

    /// <summary>
    /// EOL starts false until the component assigns it.
    /// </summary>
    public bool EOL { get { return _EOL; }}
    internal bool _EOL = false;

    public SnntpTransferEventArgs() {
    }
  }
}
