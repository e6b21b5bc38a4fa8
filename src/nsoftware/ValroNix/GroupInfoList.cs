/*
 * Public list of GroupInfo over engine ServerInfo items; conversion runs in both directions and
 * leaves already converted objects as they are.
 */
using App.Exceptions;
using System.Collections;

namespace nsoftware.ValroNix {

  public sealed class GroupInfoList : WrappedList<GroupInfo> {
    internal GroupInfoList(IList list, bool readOnly) : base(list, readOnly) {
    }

    internal override object Wrap(object o) {
      return (o is GroupInfo) ? o : new GroupInfo((ServerInfo)o);
    }

    internal override object Unwrap(object o) {
      return (o is ServerInfo) ? o : ((GroupInfo)o).Unwrap();
    }

    /// <summary>
    /// Lets the base class create new lists of this type.
    /// </summary>
    internal override WrappedList<GroupInfo> Create(IList list, bool readOnly) {
      return new GroupInfoList(list, readOnly);
    }
  }
}
