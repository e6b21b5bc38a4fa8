/*
 * Public list of ArticleInfo over an engine list holding OverviewEntry items; Wrap and Unwrap
 * convert either way and pass through objects already of the target type.
 */
using App.Exceptions;
using System.Collections;

namespace nsoftware.ValroNix {

  public sealed class ArticleInfoList : WrappedList<ArticleInfo> {
    internal ArticleInfoList(IList list, bool readOnly) : base(list, readOnly) {
    }

    internal override object Wrap(object o) {
      return (o is ArticleInfo) ? o : new ArticleInfo((OverviewEntry)o);
    }

    internal override object Unwrap(object o) {
      return (o is OverviewEntry) ? o : ((ArticleInfo)o).Unwrap();
    }

    internal override WrappedList<ArticleInfo> Create(IList list, bool readOnly) {
      return new ArticleInfoList(list, readOnly);
    }
  }
}
