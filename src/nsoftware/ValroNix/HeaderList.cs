/*
 * Public list of Header over engine HeaderValue items; Wrap and Unwrap convert in each direction
 * and pass through objects already of the target type.
 */
using App.Exceptions;
using System.Collections;

namespace nsoftware.ValroNix {

  public sealed class HeaderList : WrappedList<Header> {
    internal HeaderList(IList list, bool readOnly) : base(list, readOnly) {
    }

    internal override object Wrap(object o) {
      return (o is Header) ? o : new Header((HeaderValue)o);
    }

    internal override object Unwrap(object o) {
      return (o is HeaderValue) ? o : ((Header)o).Unwrap();
    }

    internal override WrappedList<Header> Create(IList list, bool readOnly) {
      return new HeaderList(list, readOnly);
    }
  }
}
