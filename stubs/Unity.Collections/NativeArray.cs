// Stand-in for Unity.Collections, written for this project; not Unity's code.

using System;

namespace Unity.Collections
{
    /// <summary>
    /// Fixed-length array whose copies all share one block of memory, so a copy placed in a job
    /// struct reads and writes the same items as the original. An array obtained from
    /// NativeList.AsArray is a view over the list's items.
    /// </summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private NativeBuffer<T> _buffer;
        private int _length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            _buffer = new NativeBuffer<T>(length, length);
            _length = length;
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            _buffer = new NativeBuffer<T>(array.Length, array.Length);
            Array.Copy(array, _buffer.Items, array.Length);
            _length = array.Length;
        }

        /// <summary>
        /// A view of the first length items of a buffer owned by someone else (a NativeList).
        /// </summary>
        internal NativeArray(NativeBuffer<T> buffer, int length)
        {
            _buffer = buffer;
            _length = length;
        }

        public int Length
        {
            get { return _length; }
        }

        public T this[int index]
        {
            get { return _buffer.CheckedItems[index]; }
            set { _buffer.CheckedItems[index] = value; }
        }

        public T[] ToArray()
        {
            T[] result = new T[_length];
            Array.Copy(_buffer.CheckedItems, result, _length);
            return result;
        }

        /// <summary>
        /// Copies length items from src, starting at srcIndex, into dst, starting at dstIndex.
        /// </summary>
        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            Array.Copy(src._buffer.CheckedItems, srcIndex, dst._buffer.CheckedItems, dstIndex, length);
        }

        /// <summary>
        /// Frees the memory for every copy; using any copy afterwards, or disposing it again,
        /// throws ObjectDisposedException. An array from NativeList.AsArray is the list's to dispose.
        /// </summary>
        public void Dispose()
        {
            _buffer.Free();
        }
    }
}
