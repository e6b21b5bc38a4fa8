/*
 * Event data for a change of connection state: event name, status code and description, set
 * internally before the event is raised and read-only to handlers.
 */
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
  public class SsmtpConnectionStatusEventArgs : EventArgs {

    public string ConnectionEvent { get { return _ConnectionEvent; }}
    internal string Charset = null;
    internal string _ConnectionEvent = null;

    public int StatusCode { get { return _StatusCode; }}
    internal int _StatusCode = 0;

    public string Description { get { return _Description; }}
    internal string _Description = null;

    public SsmtpConnectionStatusEventArgs() {
    }
  }
}
