#region
using System.ComponentModel;
using System.Reflection;
#endregion

namespace Gardavia.Extension;

/// <summary> 枚举类型Cache </summary>
public static class Ext_Enum
{
    /// <summary> 获取枚举字段名<para>a.GetName()=nameof(a) 等同 eff.ToString()、(string)eff、(string)(object)eff</para></summary>
    public static string GetName(this Enum eff) => Enum.GetName(eff.GetType(), eff);

    /// <summary> 枚举名 解析为当前类型枚举类型 </summary>
    public static EnumType ParseName<EnumType>(this string EnumName) => (EnumType)Enum.Parse(typeof(EnumType), EnumName);

    /// <summary> 获取枚举字段值 </summary>
    /// <param name="EnumName">枚举字段名</param>
    /// <param name="EnumType">枚举类型</param>
    /// <param name="asm">程序集</param>
    public static int? GetValue(this string EnumName, string EnumType, Assembly asm = null)
    {
        Type t = TypeParser.TryGetType(EnumType, asm);
        if (t == null) return null;
        // An undefined member gives null; values of any integral underlying type are converted.
        return t.GetField(EnumName)?.GetRawConstantValue() is { } v ? Convert.ToInt32(v) : null;
    }

    /// <summary> 获取枚举字段描述 </summary>
    /// <param name="eff"></param>
    /// <param name="orName">缺省时（未指定描述）返回枚举名称(同 eff.ToString())</param>
    public static string? GetDescription(this Enum eff, bool orName = true)
    {
        Type t = eff.GetType(); // gettype不会装箱本身就是引用型的枚举类型
        string? name = eff.GetName();
        if (name == null) { return null; }

        FieldInfo? field = t.GetField(name);
        if (field == null) { return null; }

        if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is not DescriptionAttribute attr)
        {
            return orName ? name : null;
        }
        return attr.Description;
    }
}
