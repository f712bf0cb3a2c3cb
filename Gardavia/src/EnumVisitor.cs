/*
 * Lets an enum type T be enumerated like a sequence and exported as a DataTable or a list of rows.
 * Each row holds the member name, its numeric value, and the text of the member's
 * DescriptionAttribute, or the name when no such attribute exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Gardavia;

public class EnumRow
{
    public string Name { get; set; } = string.Empty;

    public int Value { get; set; }

    public string Description { get; set; } = string.Empty;
}

public class EnumVisitor<T> : IEnumerable<T>
{
    /// <summary>
    /// 方便IDE的智能提示而设的方法
    /// </summary>
    public static IEnumerable<T> AsEnumerable()
    {
        return new EnumVisitor<T>();
    }

    /// <summary>
    /// 遍历枚举值
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        // Enum.GetValues throws ArgumentException when T is not an enum type.
        return Enum.GetValues(typeof(T)).Cast<T>().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    /// <summary>
    /// 将枚举列表转换为DataTable
    /// </summary>
    public DataTable ToDataTable()
    {
        var dt = new DataTable();
        dt.Columns.Add("Name");
        // The column is long, so values of any integral underlying type fit.
        dt.Columns.Add("Value", typeof(long));
        dt.Columns.Add("Description");
        var t = typeof(T);
        foreach (var emKey in Enum.GetValues(t))
        {
            var name = emKey.ToString()!;
            // Converted rather than unboxed, so byte, short or long enums work too.
            var value = Convert.ToInt64(emKey);
            var description = name;
            var fd = t.GetField(name);
            // The attribute is read from the enum field that has this name, so members without one
            // keep their name as the description.
            if (fd?.GetCustomAttribute(typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
            {
                description = attribute.Description;
            }
            var row = dt.NewRow();
            row["Name"] = name;
            row["Value"] = value;
            row["Description"] = description;
            dt.Rows.Add(row);
        }
        return dt;
    }
    /// <summary>
    /// 将枚举列表转换为List
    /// </summary>
    public List<EnumRow> ToList()
    {
        var list = new List<EnumRow>();
        var t = typeof(T);
        foreach (var emKey in Enum.GetValues(t))
        {
            var item = new EnumRow
            {
                Name = emKey.ToString()!,
                Value = Convert.ToInt32(emKey)
            };
            item.Description = item.Name;
            var fd = t.GetField(item.Name);
            if (fd?.GetCustomAttribute(typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
            {
                item.Description = attribute.Description;
            }
            list.Add(item);
        }
        return list;
    }
}
