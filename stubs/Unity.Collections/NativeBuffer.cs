// Stand-in for Unity.Collections, written for this project; not Unity's code.

using System;

namespace Unity.Collections
{
    /// <summary>
    /// The memory shared by every copy of a NativeArray or NativeList, and by the arrays a list
    /// hands out through AsArray. Items is null once the owner is disposed.
    /// </summary>
    internal sealed class NativeBuffer<T> where T : struct
    {
        internal T[] Items;

        /// <summary>
        /// Number of items in use. For an array this is its length; for a list it can be less
        /// than Items.Length, which is then the capacity.
        /// </summary>
        internal int Count;

        internal NativeBuffer(int capacity, int count)
        {
            Items = new T[capacity];
            Count = count;
        }

        internal T[] CheckedItems
        {
            get
            {
                T[] items = Items;
                if (items == null)
                {
                    throw new ObjectDisposedException(typeof(T).Name + " container", "The native container has been disposed.");
                }
                return items;
            }
        }

        /// <summary>Drops the items; like any use after that, freeing again throws.</summary>
        internal void Free()
        {
            _ = CheckedItems;
            Items = null;
            Count = 0;
        }
    }
}
