/*
 * Public list of MIMEPart wrappers over engine MimePart items, two type names that differ only in
 * letter case; Wrap and Unwrap map between them.
 */
using App.Exceptions;
using System.Collections;

namespace nsoftware.ValroNix {

  public sealed class MIMEPartList : WrappedList<MIMEPart> {
    internal MIMEPartList(IList list, bool readOnly) : base(list, readOnly) {
    }

    internal override object Wrap(object o) {
      return (o is MIMEPart) ? o : new MIMEPart((MimePart)o);
    }

    internal override object Unwrap(object o) {
      return (o is MimePart) ? o : ((MIMEPart)o).Unwrap();
    }

    internal override WrappedList<MIMEPart> Create(IList list, bool readOnly) {
      return new MIMEPartList(list, readOnly);
    }
  }
}
