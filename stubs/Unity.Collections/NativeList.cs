// Stand-in for Unity.Collections, written for this project; not Unity's code.

using System;

namespace Unity.Collections
{
    /// <summary>
    /// Growable list whose copies all share one block of memory, so a copy placed in a job
    /// struct sees the same items and the same Length as the original.
    /// </summary>
    public struct NativeList<T> : IDisposable where T : struct
    {
        private NativeBuffer<T> _buffer;

        public NativeList(Allocator allocator)
        {
            _buffer = new NativeBuffer<T>(0, 0);
        }

        public int Length
        {
            get { return _buffer.Count; }
        }

        public T this[int index]
        {
            get { return _buffer.CheckedItems[index]; }
            set { _buffer.CheckedItems[index] = value; }
        }

        /// <summary>
        /// Sets Length, growing the storage if needed. Items that become part of the list keep
        /// whatever the storage held (zero if never written).
        /// </summary>
        public void ResizeUninitialized(int length)
        {
            T[] items = _buffer.CheckedItems;
            if (length > items.Length)
            {
                int capacity = Math.Max(length, items.Length * 2);
                T[] grown = new T[capacity];
                Array.Copy(items, grown, _buffer.Count);
                _buffer.Items = grown;
            }
            _buffer.Count = length;
        }

        /// <summary>
        /// A NativeArray over the list's current items, sharing their memory. Its Length is the
        /// list's Length at the time of the call.
        /// </summary>
        public NativeArray<T> AsArray()
        {
            return new NativeArray<T>(_buffer, _buffer.Count);
        }

        /// <summary>
        /// Frees the memory for every copy and for arrays from AsArray. Using any of them
        /// afterwards throws.
        /// </summary>
        public void Dispose()
        {
            _buffer.Free();
        }
    }
}
