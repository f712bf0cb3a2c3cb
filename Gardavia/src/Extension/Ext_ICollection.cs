/*
 * Refills a collection in place: it is cleared, then one element created from each source item is
 * added, so the collection reference itself stays the same.
 */
#region
using System.Collections.Generic;
#endregion

namespace Gardavia.Extension;

/// <summary> System.Collections.Generic.ICollection 扩展 </summary>
public static class Ext_ICollection
{
    /// <summary> 引用重置填充 </summary>
    public static void Reset<T, TSrc>(this ICollection<T> lst, IEnumerable<TSrc> list, Func<TSrc, T> create)
    {
        lst.Clear();
        foreach (TSrc item in list)
        {
            T node = create(item);
            lst.Add(node);
        }
    }
}
