/*
 * Converts values between types and provides hex and spreadsheet helpers. TryChangeType does the
 * work and returns a (value, success) pair. It tries, in order, plain assignability, ToString for
 * string targets, enum parsing, a static Parse(string) found by reflection, and
 * Convert.ChangeType, and returns the caller's fallback with false when all of them fail. The
 * generic wrappers first try a direct cast and only then call TryChangeType. ChangeType and
 * ChangeTypeT throw away the success flag.
 */
using Gardavia.Extension;
using System.Collections;
using System.Text;

namespace Gardavia;

public static class Cast
{
    public static T ChangeTypeT<T>(this object obj) => ChangeTypeT(obj, default(T)!);

    public static T ChangeTypeT<T>(object obj, T fValue)
    {
        return TryChangeTypeT(obj, fValue).Item1;
    }

    /// <summary>
    /// IConvertible 转换为 Int16/Int32/UInt32/UInt64/Double/Uri/Byte/Char/String/DateTime
    /// 支持IConvertible类型(数字/字符串/时间)互相转换,其它类型只能转换为String和本身类型
    /// 不可转换时返回fValue
    /// </summary>
    public static object? ChangeType(this object obj, Type type, object? fValue = null)
    {
        return TryChangeType(obj, type, fValue).Item1;
    }

    public static (T, bool) TryChangeTypeT<T>(this object obj) => TryChangeTypeT(obj, default(T)!);

    public static (T, bool) TryChangeTypeT<T>(object obj, T fValue)
    {
        (T, bool) re;
        try
        {
            // A direct cast works for the exact type and for reference conversions, but unboxing a
            // boxed int as long throws, and that case then goes through the conversion path.
            re = ((T)obj, true);
        }
        catch
        {
            try
            {
                var kv = TryChangeType(obj, typeof(T), fValue);
                var value = kv.Item1;
                var success = kv.Item2;
                // When the converted value is null and T is a value type, this cast throws and the
                // outer catch returns (fValue, false).
                re = ((T)value!, success);
            }
            catch
            {
                re = (fValue, false);
            }
        }
        return re;
    }

    /// <summary>
    /// IConvertible 转换为 Int16/Int32/UInt32/UInt64/Double/Uri/Byte/Char/String/DateTime
    /// 支持IConvertible类型(数字/字符串/时间)互相转换,其它类型只能转换为String和本身类型
    /// 不可转换时返回null
    /// </summary>
    public static (object? v, bool r) TryChangeType(this object? obj, Type type, object? fValue = null)
    {
        (object? v, bool r) returnFunc()
        {
            try
            {
                if (obj == null)
                {
                    // Null input counts as success: a value type target gets its default instance
                    // (0 for int), and a reference type target gets null.
                    return (type.IsValueType ? Activator.CreateInstance(type) : null, true);
                }

                var objType = obj.GetType();
                if (objType.IsNullable())
                {
                    // The pair from GetOriginValueInNullable gives the inner value and its real
                    // type, and matching then uses that type.
                    var kv = obj.GetOriginValueInNullable();
                    obj = kv.Item1;
                    var realType = kv.Item2;
                    if (obj == null)
                    {
                        return (type.IsValueType ? Activator.CreateInstance(type) : null, true);
                    }
                    objType = realType;
                }

                var outType = type;
                var isTypeNullable = type.IsNullable();
                object? value = null;
                var success = false;
                if (isTypeNullable)
                {
                    // A Nullable<X> target is matched as X, and the result is wrapped back into
                    // outType at the end.
                    type = Nullable.GetUnderlyingType(type)!;
                }

                if (objType.IsAssignableTo(type))
                {
                    value = obj; success = true;
                }
                else if (type.IsAssignableTo(typeof(string)))
                {
                    // Any object can reach a string target this way, because it only needs
                    // ToString.
                    value = obj.ToString(); success = true;
                }
                else if (type.IsEnum)
                {
                    try
                    {
                        // Strings are parsed by member name or by number; other values go through
                        // ToObject, so 2 becomes the member whose value is 2.
                        value = obj is string s
                            ? Enum.Parse(type, s)
                            : Enum.ToObject(type, obj);
                        success = true;
                    }
                    catch
                    {
                        success = false;
                    }
                }

                if (!success && objType.IsAssignableTo(typeof(string)))
                {
                    try
                    {
                        // Looks for a public static Parse that takes a single string, so "12" with
                        // target int calls int.Parse("12") and returns 12.
                        var parseMethod = type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                          .FirstOrDefault(x => x.Name == nameof(int.Parse)
                                               && x.GetParameters().Length == 1
                                               && x.GetParameters()[0].ParameterType.IsAssignableTo(typeof(string)));
                        if (parseMethod != null)
                        {
                            value = parseMethod.Invoke(null, [obj]);
                            success = true;
                        }
                    }
                    catch
                    {
                        success = false;
                    }
                }

                if (!success)
                {
                    try
                    {
                        // Last attempt; it only works when obj implements IConvertible and can
                        // convert to the target.
                        value = Convert.ChangeType(obj, type);
                        success = true;
                    }
                    catch
                    {
                        success = false;
                    }
                }

                if (!success)
                {
                    return (fValue, false);
                }

                if (isTypeNullable)
                {
                    // Builds a Nullable<X> around the value; once boxed, this becomes the plain X
                    // value again.
                    value = Activator.CreateInstance(outType, value!);
                }
                return (value, true);
            }
            catch
            {
                // Any exception that no earlier step caught turns into the fallback result.
                return (fValue, false);
            }
        }
        return returnFunc();
    }

    /// <summary>
    /// 转Excel对象
    /// </summary>
    public static object ToExcelObject(object obj)
    {
        switch (obj)
        {
            case DBNull:
                return string.Empty;
            case bool:
            case byte:
                {
                    // true becomes 1 and a byte becomes its int value, so the sheet receives a
                    // number.
                    var i = Convert.ToInt32(obj);
                    return ToExcelObject(i);
                }
            case Guid:
                return obj.ToString()!;
            case byte[] bs:
                // For example, bytes 0x0A and 0xFF become "0x0AFF".
                return "0x" + BytesToHexString(bs);
            default:
                return obj;
        }
    }

    #region 16进制

    /// <summary>
    /// 字节数组 -> Base16字符串
    /// </summary>
    public static string BytesToHexString(ICollection<byte> input)
    {
        StringBuilder hexString = new();
        foreach (var item in input)
        {
            // X2 writes each byte as exactly two uppercase hex digits.
            hexString.Append(item.ToString("X2"));
        }
        return hexString.ToString();
    }

    /// <summary>
    /// Base16字符串->字节数组
    /// </summary>
    public static byte[]? HexStringToBytes(string input)
    {
        // Strips every repeated leading lowercase "0x"; an uppercase "0X" stays and fails when
        // parsed.
        while(input.StartsWith("0x"))
        {
            input = input[2..];
        }
        // Input that is empty or one character long returns null instead of an empty array.
        if (input.Length <= 1) return null;

        // Odd lengths drop the last digit, so "ABC" gives a single byte, 0xAB.
        var returnBytes = new byte[input.Length / 2];
        for (int i = 0, t = 2; t <= input.Length; i += 2, t += 2)
        {
            string x = input.Substring(i, 2);
            returnBytes[i / 2] = Convert.ToByte(x, 16);
        }

        return returnBytes;
    }

    /// <summary>
    /// Base16字符串->IEnumerable
    /// </summary>
    public static IList<byte> HexStringToBytesList(string input)
    {
        while (input.StartsWith("0x"))
        {
            input = input[2..];
        }
        // Unlike HexStringToBytes, this returns an empty list for short input; a trailing odd
        // digit is also dropped.
        var returnBytes = new List<byte>(input.Length / 2);

        // i marks the end of each two-digit pair, so the loop stops before it would read past the
        // string.
        for (int i = 2; i <= input.Length; i += 2)
        {
            string x = input.Substring(i - 2, 2);
            returnBytes.Add(Convert.ToByte(x, 16));
        }

        return returnBytes;
    }

    #endregion
}
