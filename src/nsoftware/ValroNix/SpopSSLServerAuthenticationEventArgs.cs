using System;

namespace nsoftware.ValroNix {
  public class SpopSSLServerAuthenticationEventArgs : EventArgs {

    public byte[] CertEncodedB { get { return _CertEncodedB; }}
    internal string Charset = null;
    internal byte[] _CertEncodedB = null;

    /// <summary>
    /// This is decoded from CertEncodedB with Charset each time it is read.
    /// </summary>
    public string CertEncoded { get { return App.Exceptions.CertificateTextDecoder.ToText(this.CertEncodedB, this.Charset); }}

    public string CertSubject { get { return _CertSubject; }}
    internal string _CertSubject = null;

    public string CertIssuer { get { return _CertIssuer; }}
    internal string _CertIssuer = null;

    public string Status { get { return _Status; }}
    internal string _Status = null;

    /// <summary>
    /// The only member a handler can set. It defaults to false.
    /// </summary>
    public bool Accept { 
      get { return _Accept; }
      set { _Accept = value; }
    }
    internal bool _Accept = false;

    public SpopSSLServerAuthenticationEventArgs() {
    }
  }
}
