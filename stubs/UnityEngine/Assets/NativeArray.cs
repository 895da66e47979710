// Stand-in for the engine's Unity.Collections.NativeArray: a managed array with the same surface.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        Temp = 2
    }

    public partial struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] m_items;

        public NativeArray(T[] array, Allocator allocator)
        {
            // A null array gives an empty array here, where Unity throws ArgumentNullException,
            // and the allocator argument is ignored.
            m_items = array != null ? (T[])array.Clone() : new T[0];
        }

        public bool IsCreated { get { return m_items != null; } }
        public int Length { get { return m_items != null ? m_items.Length : 0; } }

        public T this[int index]
        {
            get { return m_items[index]; }
            set { m_items[index] = value; }
        }

        public void Dispose()
        {
            m_items = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)(m_items ?? new T[0])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
