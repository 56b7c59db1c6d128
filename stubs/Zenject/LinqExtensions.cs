// Stand-in for ModestTree's IsEmpty extension (shipped with Zenject), written for this project;
// not the maker's code.
using System.Collections.Generic;
using System.Linq;

namespace ModestTree
{
    public static class LinqExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> enumerable)
        {
            return !enumerable.Any();
        }
    }
}
