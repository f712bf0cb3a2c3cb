/*
 * Lazily caches the assembly that contains this code and the current process, so later reads reuse
 * the same objects.
 */
using System.Diagnostics;
using System.Reflection;

namespace Gardavia;

/// <summary>
/// 全局对象集合
/// </summary>
public static partial class GlobalObject
{
    private static Assembly? TheAssembly_m;
    private static Process? TheProcess_m;


    /// <summary>
    /// 本类代码
    /// </summary>
    public static Assembly? TheAssembly
    {
        get
        {
            // Called here, GetExecutingAssembly returns the library's own assembly, not the host
            // application's.
            TheAssembly_m ??= Assembly.GetExecutingAssembly();

            return TheAssembly_m;
        }
    }

    /// <summary>
    /// 本进程
    /// </summary>
    public static Process TheProcess => TheProcess_m ??= Process.GetCurrentProcess();
}
