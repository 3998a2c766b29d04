// Stands in for the Apex library's collection helpers (namespace Apex): AddRange on any IList.
using System.Collections.Generic;

namespace Apex
{
    public static class ListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }
    }
}
