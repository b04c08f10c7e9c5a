// Stand-in of Unity's Unity.Collections.NativeArray<T>: a view on engine-owned data (here a managed array).
namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        private readonly T[] m_items;

        /// <summary>Wraps the data a stand-in API hands out (e.g. a GPU readback).</summary>
        internal NativeArray(T[] items) { m_items = items; }

        /// <summary>A managed copy of the elements.</summary>
        public T[] ToArray() => m_items == null ? new T[0] : (T[])m_items.Clone();
    }
}
