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
        private bool _isView;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be 0 or more.");
            }
            NativeBuffer<T>.CheckAllocator(allocator);
            _buffer = new NativeBuffer<T>(length, length);
            _length = length;
        }

        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            NativeBuffer<T>.CheckAllocator(allocator);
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
            _isView = true;
        }

        public int Length
        {
            get { return _length; }
        }

        public T this[int index]
        {
            get
            {
                T[] items = GetItems();
                CheckIndex(index);
                return items[index];
            }
            set
            {
                T[] items = GetItems();
                CheckIndex(index);
                items[index] = value;
            }
        }

        public T[] ToArray()
        {
            T[] items = GetItems();
            T[] result = new T[_length];
            Array.Copy(items, result, _length);
            return result;
        }

        /// <summary>
        /// Copies length items from src, starting at srcIndex, into dst, starting at dstIndex.
        /// </summary>
        public static void Copy(NativeArray<T> src, int srcIndex, NativeArray<T> dst, int dstIndex, int length)
        {
            T[] srcItems = src.GetItems();
            T[] dstItems = dst.GetItems();
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be 0 or more.");
            }
            if (srcIndex < 0 || srcIndex + length > src._length)
            {
                throw new ArgumentOutOfRangeException(nameof(srcIndex), "Source range " + srcIndex + ".." + (srcIndex + length) + " is outside 0.." + src._length + ".");
            }
            if (dstIndex < 0 || dstIndex + length > dst._length)
            {
                throw new ArgumentOutOfRangeException(nameof(dstIndex), "Destination range " + dstIndex + ".." + (dstIndex + length) + " is outside 0.." + dst._length + ".");
            }
            Array.Copy(srcItems, srcIndex, dstItems, dstIndex, length);
        }

        /// <summary>
        /// Frees the memory for every copy. Using any copy afterwards throws. An array from
        /// NativeList.AsArray does not own its memory and cannot be disposed.
        /// </summary>
        public void Dispose()
        {
            GetItems();
            if (_isView)
            {
                throw new InvalidOperationException("A NativeArray from NativeList.AsArray does not own its memory; dispose the list instead.");
            }
            _buffer.Items = null;
        }

        private T[] GetItems()
        {
            if (_buffer == null)
            {
                throw new InvalidOperationException("The NativeArray has not been allocated.");
            }
            return _buffer.CheckedItems;
        }

        private void CheckIndex(int index)
        {
            if ((uint)index >= (uint)_length)
            {
                throw new IndexOutOfRangeException("Index " + index + " is out of range of '" + _length + "' Length.");
            }
        }
    }
}
