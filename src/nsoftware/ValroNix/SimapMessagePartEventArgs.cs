/*
 * Event data describing one message part: its id, size, content type, file name, encoding,
 * parameters, multipart mode, content id and disposition. All are read-only to subscribers and are
 * set through internal backing fields. Any field left unset stays null, or 0 for Size.
 */
using System;

namespace nsoftware.ValroNix {
  public class SimapMessagePartEventArgs : EventArgs {

    public string PartId { get { return _PartId; }}
    internal string Charset = null;
    internal string _PartId = null;

    /// <summary>
    /// Held as a long so large parts fit; defaults to 0.
    /// </summary>
    public long Size { get { return _Size; }}
    internal long _Size = 0;

    public string ContentType { get { return _ContentType; }}
    internal string _ContentType = null;

    public string Filename { get { return _Filename; }}
    internal string _Filename = null;

    public string ContentEncoding { get { return _ContentEncoding; }}
    internal string _ContentEncoding = null;

    public string Parameters { get { return _Parameters; }}
    internal string _Parameters = null;

    public string MultipartMode { get { return _MultipartMode; }}
    internal string _MultipartMode = null;

    public string ContentId { get { return _ContentId; }}
    internal string _ContentId = null;

    public string ContentDisposition { get { return _ContentDisposition; }}
    internal string _ContentDisposition = null;

    public SimapMessagePartEventArgs() {
    }
  }
}
