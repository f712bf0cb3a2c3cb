/*
 * Static helpers: a cached check of whether the entry assembly was built for debugging, a lookup
 * of the method two frames up the stack, XOR-based swaps for each integer width, and an equality
 * test that accepts nulls.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Gardavia.Utils;

public static class Util
{
    private static bool? _isDebugMode;

    /// <summary>
    /// 判断是否debug模式,工程文件生成正式版时将优化(生成调试信息修改为pdb-only)可正常判断
    /// </summary>
    public static bool IsDebug
    {
        get
        {
            // The value is cached after the first read that finds a DebuggableAttribute; when none
            // is found the field stays null and the lookup repeats on each read.
            if (_isDebugMode.HasValue) return _isDebugMode.Value;

            // Without an entry assembly, the assembly of the outermost stack frame's method is
            // used instead.
            var attribute = (Assembly.GetEntryAssembly() ?? new StackTrace().GetFrames().Last().GetMethod().Module.Assembly)?
                .GetCustomAttribute<DebuggableAttribute>();
            // True only when EnableEditAndContinue is among the flags; a missing attribute reads
            // as false.
            _isDebugMode = attribute?.DebuggingFlags.HasFlag(DebuggableAttribute.DebuggingModes.EnableEditAndContinue);
            return _isDebugMode.GetValueOrDefault();
        }
    }

    /// <summary>
    /// 获取调用当前方法的方法
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static MethodBase GetCallingMethod() => new StackFrame(2).GetMethod();

    public static (long value1, long value2) ExchangeValue(long value1, long value2)
    {
        // Swaps without a temporary: for 5 and 3, value1 becomes 6, value2 becomes 3^6 = 5, then
        // value1 becomes 6^5 = 3, returning (3, 5). Equal inputs come back unchanged.
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    /// <summary>
    /// Same three-step XOR swap as the long overload, repeated for each other integer width.
    /// </summary>
    public static (ulong value1, ulong value2) ExchangeValue(ulong value1, ulong value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static (int value1, int value2) ExchangeValue(int value1, int value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static (uint value1, uint value2) ExchangeValue(uint value1, uint value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static (short value1, short value2) ExchangeValue(short value1, short value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static (ushort value1, ushort value2) ExchangeValue(ushort value1, ushort value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static (sbyte value1, sbyte value2) ExchangeValue(sbyte value1, sbyte value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static (byte value1, byte value2) ExchangeValue(byte value1, byte value2)
    {
        value1 ^= value2;
        value2 ^= value1;
        value1 ^= value2;
        return (value1, value2);
    }

    public static bool IsEquals(object value1, object value2)
    {
        if (value1 == null && value2 == null)
            return true;
        // == on object compares references, so equal boxed values reach the Equals branch; here at
        // least one side is non-null, and its Equals is called with the other.
        if (value1 == value2)
            return true;
        else
        {
            if (value1 is not null)
            {
                return value1.Equals(value2);
            }
            else
            {
                return value2.Equals(value1);
            }
        }
    }
}
