using System;

namespace App.Exceptions {

internal sealed class EndOfElementsException : Exception {

  internal EndOfElementsException() : base("No more elements.") {
  }
}

internal class ElementEnumerator {

  private int index;
  private System.Collections.ArrayList items;

  internal ElementEnumerator() {
    index = 0;
    items = null;
  }

  public virtual object Next() {
    if (items == null || (index >= items.Count)) {
      throw new EndOfElementsException();
    }
    System.Collections.ArrayList list = items;
    int i;
    index = (i = index) + 1;
    return list[i];
  }

  public virtual bool HasNext() {
    if (items != null && index < items.Count) {
      return true;
    }
    return false;
  }
}
}
