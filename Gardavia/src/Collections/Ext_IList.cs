/*
 * Empties a non-generic list and refills it by casting each source element to TSrc and converting
 * it with create.
 */
using System.Collections;

namespace Gardavia.Collections
{
    public static class Ext_IList
    {
        public static void Reset<T, TSrc>(this IList lst, IEnumerable list, Func<TSrc, T> create)
        {
            lst.Clear();
            foreach (TSrc item in list)
            {
                var node = create(item);
                lst.Add(node);
            }
        }
    }
}
