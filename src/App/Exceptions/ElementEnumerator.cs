/*
 * Walks an ArrayList by index, returning one element per Next call and throwing
 * EndOfElementsException once exhausted; items starts null, so the base enumerator reports no
 * elements.
 */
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
    return items[index++];
  }

  public virtual bool HasNext() {
    return items != null && index < items.Count;
  }
}
}
