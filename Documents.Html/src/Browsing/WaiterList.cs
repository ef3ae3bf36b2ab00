/*
 * A collection that several threads add to, remove from and enumerate at once. Every change
 * takes a lock, and enumeration walks a copy taken under the lock.
 */
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Browsing
{
  internal class WaiterList<T> : ICollection<T>
  {
    private readonly List<T> items = new List<T>();

    public int Count
    {
      get { lock (items) return items.Count; }
    }

    public bool IsReadOnly => false;

    public void Add(T item)
    {
      lock (items) items.Add(item);
    }

    public bool Remove(T item)
    {
      lock (items) return items.Remove(item);
    }

    public void Clear()
    {
      lock (items) items.Clear();
    }

    public bool Contains(T item)
    {
      lock (items) return items.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      lock (items) items.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator()
    {
      lock (items) return new List<T>(items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
