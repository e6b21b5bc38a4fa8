/*
 * Public list of Certificate over engine CertificateHandle items; Wrap builds a Certificate around
 * a handle, Unwrap returns the handle, and both pass through objects already converted.
 */
using App.Exceptions;
using System.Collections;

namespace nsoftware.ValroNix {

  public sealed class CertificateList : WrappedList<Certificate> {
    internal CertificateList(IList list, bool readOnly) : base(list, readOnly) {
    }

    internal override object Wrap(object o) {
      return (o is Certificate) ? o : new Certificate((CertificateHandle)o);
    }

    internal override object Unwrap(object o) {
      return (o is CertificateHandle) ? o : ((Certificate)o).Unwrap();
    }

    internal override WrappedList<Certificate> Create(IList list, bool readOnly) {
      return new CertificateList(list, readOnly);
    }
  }
}
