/*
 * Extends ArrayList with alternative names for common list operations, plus resizing, a bracketed
 * text form and a clone that stays an ObjectList.
 */
using System;

namespace App.Exceptions {

internal sealed class ObjectList : System.Collections.ArrayList {

  public ObjectList() {
  }

  public ObjectList(System.Collections.ICollection items) : base(items) {
  }

  internal int Size() {
    return Count;
  }

  /// <summary>
  /// Shrinking drops the tail; growing pads with nulls, so Count 3 and Resize(5) appends two nulls.
  /// </summary>
  internal void Resize(int size) {
    if (size < Count) {
      RemoveRange(size, Count - size);
    } else {
      while (size > Count) Add(null);
    }
  }

  internal void InsertAt(object item, int index) {
    Insert(index, item);
  }

  internal void Append(object item) {
    Add(item);
  }

  internal void AppendAll(System.Collections.ICollection items) {
    AddRange(items);
  }

  /// <summary>
  /// Takes the index first, unlike InsertAt, which takes the item first.
  /// </summary>
  internal void InsertItem(int index, object item) {
    InsertAt(item, index);
  }

  internal void Replace(object item, int index) {
    this[index] = item;
  }

  internal object Last() {
    if (Count == 0) {
      throw new Exception();
    }
    return this[Count - 1];
  }

  internal bool IsEmpty() {
    return(Count == 0);
  }

  internal object ItemAt(int index) {
    return this[index];
  }

  internal object ElementAt(int index) {
    return this[index];
  }

  /// <summary>
  /// Removes only the first equal element and reports whether one was found.
  /// </summary>
  internal bool RemoveItem(object item) {
    int index = IndexOf(item);
    if (index != -1) {
      RemoveAt(index);
    }
    return index != -1;
  }

  internal void RemoveItemAt(int index) {
    RemoveAt(index);
  }

  public override string ToString() {
    System.Text.StringBuilder text = new System.Text.StringBuilder();
    text.Append('[');
    for (int i = 0; i < Count; i++) {
      if (i > 0) {
        text.Append(", ");
      }
      text.Append(this[i]);
    }
    text.Append(']');
    return text.ToString();
  }

  /// <summary>
  /// Copies element references into a new ObjectList, so the elements themselves are shared with
  /// the original.
  /// </summary>
  public override object Clone() {
    return new ObjectList(this);
  }
}
}
