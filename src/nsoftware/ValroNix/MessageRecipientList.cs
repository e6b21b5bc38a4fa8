/*
 * Public list of MessageRecipient over engine EnvelopeAddress items; Wrap builds a wrapper around
 * an address, Unwrap returns the address, and each passes through objects already converted.
 */
using App.Exceptions;
using System.Collections;

namespace nsoftware.ValroNix {

  public sealed class MessageRecipientList : WrappedList<MessageRecipient> {
    internal MessageRecipientList(IList list, bool readOnly) : base(list, readOnly) {
    }

    internal override object Wrap(object o) {
      return (o is MessageRecipient) ? o : new MessageRecipient((EnvelopeAddress)o);
    }

    internal override object Unwrap(object o) {
      return (o is EnvelopeAddress) ? o : ((MessageRecipient)o).Unwrap();
    }

    internal override WrappedList<MessageRecipient> Create(IList list, bool readOnly) {
      return new MessageRecipientList(list, readOnly);
    }
  }
}
