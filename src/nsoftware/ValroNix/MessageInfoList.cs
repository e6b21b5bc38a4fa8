/*
 * Presents an IList of MessageInfoEntry objects as a typed list of MessageInfo. Writes unwrap
 * values to entries before storing, and reads wrap what is stored in a new MessageInfo each time.
 * Both conversions let through items already in the target form, which matters after Clone, whose
 * inner list holds MessageInfo wrappers. A readOnly flag set at construction makes every mutator
 * throw NotSupportedException before the inner list changes. Count and the sync and fixed-size
 * properties come straight from the inner list.
 */
using App.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.ValroNix {

  public sealed class MessageInfoList : ICloneable, IList<MessageInfo>, IList {
    /// <summary>
    /// Adopted as given, so the caller's list and this wrapper see the same items.
    /// </summary>
    private IList m_List = null;
    private bool readOnly = false;

    internal MessageInfoList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }


    public void Add(MessageInfo value) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      // A null value is stored as null, because UnwrapHelper skips Unwrap for null.
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(MessageInfo value) {
      // The search uses the unwrapped entry, so any wrapper around a stored entry matches it.
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(MessageInfo value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, MessageInfo value) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      m_List.Insert(index, UnwrapHelper(value));
    }

    public bool Remove(MessageInfo value) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      // IList.Remove reports nothing, so Contains runs first to give the bool result.
      bool result = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return result;
    }

    public void CopyTo(MessageInfo[] array, int index) {
      IEnumerator enumerator = GetEnumerator();
      // GetEnumerator already wraps each item, and WrapHelper returns a MessageInfo unchanged. The
      // loop ends at the array's end: with 3 items, a length-2 array and index 1, only item 0
      // lands, in slot 1.
      while(enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    public IEnumerator<MessageInfo> GetEnumerator() {
      return new MessageInfoEnumerator(m_List.GetEnumerator(), new ItemWrapper(Wrap));
    }


    /// <summary>
    /// A value of any type other than MessageInfoEntry or MessageInfo throws InvalidCastException
    /// in Unwrap before anything is added.
    /// </summary>
    public int Add(object value) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      return m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, object value) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index] {
      get {return WrapHelper(m_List[index]);}
      set {
        if(readOnly)
          throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      m_List.Remove(UnwrapHelper(value));
    }

    public void CopyTo(Array array, int index) {
      // Takes items from the inner list and wraps them itself; the same silent end-of-array cutoff
      // applies.
      IEnumerator enumerator = m_List.GetEnumerator();
      while(enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
    }

    /// <summary>
    /// An item that is already a MessageInfo, as in a cloned list, is returned as is.
    /// </summary>
    private static object Wrap(object o) {
      if(o is MessageInfo)
        return o;
      return new MessageInfo((MessageInfoEntry)o);
    }

    /// <summary>
    /// Entries pass through unchanged, so callers of the object overloads may hand in either form.
    /// </summary>
    private static object Unwrap(object o) {
      if(o is MessageInfoEntry)
        return o;
      return ((MessageInfo)o).Unwrap();
    }

    private object WrapHelper(object o) {
      return (o == null) ? null : Wrap(o);
    }

    private object UnwrapHelper(object o) {
      return (o == null) ? null : Unwrap(o);
    }


    public int Count {
      get {return m_List.Count;}
    }

    public bool IsSynchronized {
      get {return m_List.IsSynchronized;}
    }

    public object SyncRoot {
      get {return m_List.SyncRoot;}
    }

    public void AddRange(MessageInfoList coll) {
      // Items are cloned one by one, so the two lists share no wrappers. A read-only target throws
      // on the first item, but an empty coll returns quietly.
      foreach (MessageInfo item in coll){
        Add((MessageInfo)item.Clone());
      }
    }

    public void Clear() {
      if (readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      m_List.Clear();
    }

    public bool IsFixedSize {
      get {return m_List.IsFixedSize;}
    }

    /// <summary>
    /// This wrapper's own flag; the inner list's IsReadOnly is not consulted.
    /// </summary>
    public bool IsReadOnly {
      get {return readOnly;}
    }

    public void RemoveAt(int index) {
      if(readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
      m_List.RemoveAt(index);
    }

    public MessageInfo this[int index] {
      get {return (MessageInfo)WrapHelper(m_List[index]);}
      set {
        if(readOnly)
          throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      // The non-generic path enumerates through WrappingEnumerator with the same Wrap delegate.
      return new WrappingEnumerator(m_List.GetEnumerator(), new ItemWrapper(Wrap));
    }


    public object Clone() {
      // Each item is copied through MessageInfo.Clone, which returns a new MessageInfo, so the new
      // inner list holds wrappers; readOnly carries over to the copy.
      ObjectList result = new ObjectList();
      for (int i = 0; i < Count; i++){
        result.Add(this[i].Clone());
      }
      return new MessageInfoList(result, readOnly);
    }
  }
}
