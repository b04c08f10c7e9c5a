// Stand-in of Mirror's SyncList<T>: a list whose changes raise Callback at once (host mode).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    /// <summary>A synchronised list; every change raises Callback(op, index, oldItem, newItem).</summary>
    [Serializable]
    public partial class SyncList<T> : IList<T>, IReadOnlyList<T>
    {
        public enum Operation
        {
            Add,
            Clear,
            Insert,
            RemoveAt,
            Set
        }

        public delegate void SyncListChanged(Operation op, int itemIndex, T oldItem, T newItem);

        /// <summary>Raised after each change.</summary>
        public event SyncListChanged Callback;

        readonly List<T> m_items = new List<T>();

        public int Count => m_items.Count;
        /// <summary>
        /// This is always false here. Mirror reports true for a client's copy of the list and
        /// throws when that copy is changed.
        /// </summary>
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => m_items[index];
            set
            {
                T old = m_items[index];
                if (!EqualityComparer<T>.Default.Equals(old, value))
                {
                    m_items[index] = value;
                    Callback?.Invoke(Operation.Set, index, old, value);
                }
            }
        }

        public void Add(T item)
        {
            m_items.Add(item);
            Callback?.Invoke(Operation.Add, m_items.Count - 1, default, item);
        }

        public void Insert(int index, T item)
        {
            m_items.Insert(index, item);
            Callback?.Invoke(Operation.Insert, index, default, item);
        }

        public bool Remove(T item)
        {
            int i = m_items.IndexOf(item);
            if (i < 0)
            {
                return false;
            }
            RemoveAt(i);
            return true;
        }

        public void RemoveAt(int index)
        {
            T old = m_items[index];
            m_items.RemoveAt(index);
            Callback?.Invoke(Operation.RemoveAt, index, old, default);
        }

        public void Clear()
        {
            m_items.Clear();
            Callback?.Invoke(Operation.Clear, 0, default, default);
        }

        public bool Contains(T item) => m_items.Contains(item);
        public int IndexOf(T item) => m_items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => m_items.CopyTo(array, arrayIndex);
        public List<T>.Enumerator GetEnumerator() => m_items.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
    }
}
