/*
 * Presents an untyped engine IList as a typed list of public objects. Values going in are
 * unwrapped to the engine's form, and values coming out are wrapped, with null passed through
 * unchanged in both directions. Derived classes supply the Wrap, Unwrap and Create conversions,
 * and the generic and non-generic IList members share one backing list and one read-only check. A
 * read-only list rejects every mutating call with NotSupportedException, while reads, enumeration
 * and Clone still work.
 */
using App.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.ValroNix {

  /// <summary>
  ///   A list of public items over an engine's list of internal items: each access wraps or unwraps.
  /// </summary>
  public abstract class WrappedList<T> : ICloneable, IList<T>, IList where T : class, ICloneable {
    /// <summary>
    /// Holds engine-side items only, so equality in Contains, IndexOf and Remove is decided on
    /// unwrapped values.
    /// </summary>
    private IList m_List = null;
    private bool readOnly = false;

    internal WrappedList(IList list, bool readOnly) {
      m_List = list;
      this.readOnly = readOnly;
    }

    internal abstract object Wrap(object o);

    internal abstract object Unwrap(object o);

    /// <summary>
    /// Used by Clone to build a new list of the same derived type over a fresh backing list.
    /// </summary>
    internal abstract WrappedList<T> Create(IList list, bool readOnly);

    private object WrapHelper(object o) {
      return (o == null) ? null : Wrap(o);
    }

    private object UnwrapHelper(object o) {
      return (o == null) ? null : Unwrap(o);
    }

    private void CheckWritable() {
      if (readOnly)
        throw (new System.NotSupportedException("Operation prohibited: list is read-only."));
    }

    public void Add(T value) {
      CheckWritable();
      m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(T value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(T value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, T value) {
      CheckWritable();
      m_List.Insert(index, UnwrapHelper(value));
    }

    /// <summary>
    /// IList.Remove returns nothing, so presence is tested first; the result is false when the item
    /// was absent, and the list is left unchanged.
    /// </summary>
    public bool Remove(T value) {
      CheckWritable();
      bool result = m_List.Contains(UnwrapHelper(value));
      m_List.Remove(UnwrapHelper(value));
      return result;
    }

    public void CopyTo(T[] array, int index) {
      CopyTo((Array)array, index);
    }

    public IEnumerator<T> GetEnumerator() {
      // Items are wrapped lazily, one per MoveNext, so each pass over the list yields freshly
      // wrapped objects.
      IEnumerator inner = new WrappingEnumerator(m_List.GetEnumerator(), new ItemWrapper(Wrap));
      while (inner.MoveNext()) yield return (T)inner.Current;
    }

    public int Add(object value) {
      CheckWritable();
      return m_List.Add(UnwrapHelper(value));
    }

    public bool Contains(object value) {
      return m_List.Contains(UnwrapHelper(value));
    }

    public int IndexOf(object value) {
      return m_List.IndexOf(UnwrapHelper(value));
    }

    public void Insert(int index, object value) {
      CheckWritable();
      m_List.Insert(index, UnwrapHelper(value));
    }

    object IList.this[int index] {
      get {return WrapHelper(m_List[index]);}
      set {
        CheckWritable();
        m_List[index] = UnwrapHelper(value);
      }
    }

    public void Remove(object value) {
      CheckWritable();
      m_List.Remove(UnwrapHelper(value));
    }

    /// <summary>
    /// Stops at the array's end instead of throwing: with 5 items, an array of length 4 and index
    /// 2, only the first two items land in slots 2 and 3.
    /// </summary>
    public void CopyTo(Array array, int index) {
      IEnumerator enumerator = m_List.GetEnumerator();
      while(enumerator.MoveNext() && index < array.Length)
        array.SetValue(WrapHelper(enumerator.Current), index++);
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

    /// <summary>
    /// Adds clones, so the two lists never share item objects; on a read-only target, the first Add
    /// throws.
    /// </summary>
    public void AddRange(WrappedList<T> coll) {
      foreach (T item in coll){
        Add((T)item.Clone());
      }
    }

    public void Clear() {
      CheckWritable();
      m_List.Clear();
    }

    public bool IsFixedSize {
      get {return m_List.IsFixedSize;}
    }

    public bool IsReadOnly {
      get {return readOnly;}
    }

    public void RemoveAt(int index) {
      CheckWritable();
      m_List.RemoveAt(index);
    }

    public T this[int index] {
      get {return (T)WrapHelper(m_List[index]);}
      set {
        CheckWritable();
        m_List[index] = UnwrapHelper(value);
      }
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return new WrappingEnumerator(m_List.GetEnumerator(), new ItemWrapper(Wrap));
    }

    /// <summary>
    /// Deep copy: each item is wrapped, cloned and unwrapped into a new ObjectList, and the copy
    /// keeps this list's readOnly flag; Clone skips CheckWritable, so read-only lists can be
    /// cloned.
    /// </summary>
    public object Clone() {
      ObjectList result = new ObjectList();
      for (int i = 0; i < Count; i++){
        result.Add(Unwrap(this[i].Clone()));
      }
      return Create(result, readOnly);
    }
  }
}
