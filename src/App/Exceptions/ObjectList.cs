using System;

namespace App.Exceptions {

internal sealed class ObjectList : System.Collections.ArrayList {

  public ObjectList() {
  }

  public ObjectList(System.Collections.ICollection ae) : base(ae) {
  }

  internal int Size() {
    return Count;
  }

  internal void Resize(int i) {
    if (i < Count) {
      RemoveRange(i, Count - i);
    } else {
      for (;i > Count; Add(null));
    }
  }

  internal void InsertAt(object ai, int i) {
    Insert(i, ai);
  }

  internal void Append(object ai) {
    Add(ai);
  }

  internal void AppendAll(System.Collections.ICollection ae) {
    AddRange(ae);
  }

  internal void InsertItem(int i, object ai) {
    InsertAt(ai, i);
  }

  internal void Replace(object ai, int i) {
    this[i] = ai;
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

  internal object ItemAt(int i) {
    return this[i];
  }

  internal object ElementAt(int i) {
    return this[i];
  }

  internal bool RemoveItem(object ai) {
    bool flag = (IndexOf(ai) != -1);
    if (flag) {
      RemoveAt(IndexOf(ai));
    }
    return flag;
  }

  internal void RemoveItemAt(int i) {
    RemoveAt(i);
  }

  public override string ToString() {
    System.Text.StringBuilder stringbuffer = new System.Text.StringBuilder();
    stringbuffer.Append('[');
    for (int i = 0; i < Count; i++) {
      if (i > 0) {
        stringbuffer.Append(", ");
      }
      stringbuffer.Append(this[i]);
    }
    stringbuffer.Append(']');
    return stringbuffer.ToString();
  }

  public override object Clone() {
    return new ObjectList(this);
  }
}
}
