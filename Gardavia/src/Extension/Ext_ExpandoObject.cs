/*
 * Reads, tests and writes nested ExpandoObject members addressed by dotted paths such as a.b.c,
 * treating each ExpandoObject as a string-keyed dictionary. Each dot steps into a child
 * ExpandoObject; the two readers loop down the path, while SetInTree recurses and creates any
 * missing levels.
 */
#region
using System.Dynamic;
#endregion

namespace Gardavia.Extension;

/// <summary> ExpandoObject 是动态大对象，可执行动态类型带来的各种操作 </summary>
public static class Ext_ExpandoObject
{
    #region ExpandoObject TreeProp
    /// <summary> 测试子项 </summary>
    /// <param name="expando">扩展对象</param>
    /// <param name="propertyName">属性名</param>
    public static bool ContainsInTree(this ExpandoObject expando, string propertyName)
    {
        while (true)
        {
            if (expando is not IDictionary<string, object> dic) return false;
            string name = propertyName;
            // Only the first dot splits the path: for a.b.c the head is a and the remainder b.c
            // carries into the next pass, and the final segment is looked up directly.
            int index = name.IndexOf('.', StringComparison.Ordinal);
            if (index == -1) return dic.ContainsKey(name);
            name = name[..index];
            if (!dic.TryGetValue(name, out object value)) return false;
            // A path that runs through a value that is not an ExpandoObject counts as missing.
            if (value is not ExpandoObject exp) return false;
            expando = exp;
            propertyName = propertyName[(index + 1)..];
        }
    }

    /// <summary> 取得子项 </summary>
    /// <param name="expando">扩展对象</param>
    /// <param name="propertyName">属性名</param>
    public static object GetInTree(this ExpandoObject expando, string propertyName)
    {
        while (true)
        {
            if (expando is not IDictionary<string, object> dic) return null;
            string name = propertyName;
            int index = name.IndexOf('.', StringComparison.Ordinal);
            if (index == -1)
            {
                // A missing member and a stored null both give null; ContainsInTree tells the two
                // apart.
                return dic.TryGetValue(name, out var v) ? v : null;
            }
            name = name[..index];
            if (!dic.TryGetValue(name, out object value)) return null;
            if (value is not ExpandoObject exp) return null;
            expando = exp;
            propertyName = propertyName[(index + 1)..];
        }
    }

    /// <summary> 设置子项 </summary>
    /// <param name="expando">扩展对象</param>
    /// <param name="propertyName">属性名</param>
    /// <param name="value">新值</param>
    public static void SetInTree(this ExpandoObject expando, string propertyName, object value)
    {
        if (expando is not IDictionary<string, object> dic) return;
        string name = propertyName;
        int index = name.IndexOf('.', StringComparison.Ordinal);
        if (index == -1)
        {
            dic[name] = value;
        }
        else
        {
            name = name[..index];
            // Missing intermediate levels are created as empty ExpandoObjects, so setting a.b.c on
            // an empty object builds a and b first.
            if (!dic.ContainsKey(name)) dic.Add(name, new ExpandoObject());
            // If an existing intermediate is not an ExpandoObject, it is left untouched and the
            // value is not stored.
            if (dic[name] is ExpandoObject expChild)
                expChild.SetInTree(propertyName[(index + 1)..], value);
        }
    }
    #endregion
}
