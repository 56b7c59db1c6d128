// Stand-in for Unity.Collections, written for this project; not Unity's code.

using System.Collections.Generic;

namespace Unity.Collections
{
    public static class ListExtensions
    {
        /// <summary>
        /// Removes the item at index by moving the last item into its place, so it runs in
        /// constant time but changes the order of the list.
        /// </summary>
        public static void RemoveAtSwapBack<T>(this List<T> list, int index)
        {
            int last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }
    }
}
