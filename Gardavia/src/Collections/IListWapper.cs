/*
 * Wraps a given IList<T> as a Collection<T> without copying it; the parameterless form starts
 * empty.
 */
using System.Collections.ObjectModel;

namespace Gardavia.Collections;

/// <summary>
/// IList包装器: 包装一个IList&lt;T&gt;, 同时作为非泛型IList使用(按Equals比较元素)
/// </summary>
public class IListWapper<T> : Collection<T>
{
    public IListWapper()
    {
    }

    public IListWapper(IList<T> list) : base(list)
    {
    }
}
