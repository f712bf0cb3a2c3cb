/*
 * Resolves the application folders and caches them: the entry assembly's folder, this library's
 * folder, and the DefaultConfig, Config and Log folders under the library folder, falling back to
 * the entry folder. Every folder except an empty result ends with the directory separator so that
 * names can be appended directly. Only non-blank values act as a cache hit, so a blank result is
 * worked out again on the next read.
 */
using System;
using System.IO;
using System.Reflection;

namespace Gardavia;

/// <summary>
/// 全局对象集合
/// </summary>
public static partial class GlobalObject
{
    private static string? EntryFolder_m;
    private static string? DllFolder_m;
    private static string? DefaultConfigFolder_m;
    private static string? ConfigFolder_m;
    private static string? LogFolder_m;

    /// <summary>
    /// 运行路径
    /// </summary>
    public static string EntryFolder
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(EntryFolder_m))
                return EntryFolder_m;

            var entryAssembly = Assembly.GetEntryAssembly();

            // With no entry assembly, the result is empty and nothing is cached.
            if (entryAssembly == null) return string.Empty;

            EntryFolder_m = Path.GetDirectoryName(entryAssembly.Location);

            if (!string.IsNullOrWhiteSpace(EntryFolder_m))
            {
                // Cuts at the last colon past index 1, which leaves a drive letter colon alone.
                // For "C:\x\y:z" the colon is at 6, the slice [..5] keeps "C:\x\", and the
                // character before the colon is dropped along with it.
                var splitindex = EntryFolder_m.LastIndexOf(':');

                if (splitindex > 1)
                {
                    EntryFolder_m = EntryFolder_m[..(splitindex - 1)];
                }
            }

            if (!string.IsNullOrWhiteSpace(EntryFolder_m)
                && !EntryFolder_m.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator lets callers append folder or file names without adding
                // one.
                EntryFolder_m += Path.DirectorySeparatorChar.ToString();
            }
            return EntryFolder_m ?? string.Empty;
        }
    }

    /// <summary>
    /// 程序集Dll路径
    /// </summary>
    public static string DllFolder
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(DllFolder_m))
                return DllFolder_m;

            // An assembly loaded without a file has an empty Location, and this step is then
            // skipped.
            if (!string.IsNullOrWhiteSpace(TheAssembly!.Location))
                DllFolder_m = Path.GetDirectoryName(TheAssembly.Location);

            if (!string.IsNullOrWhiteSpace(DllFolder_m))
            {
                var splitindex = DllFolder_m.LastIndexOf(':');

                if (splitindex > 1)
                {
                    DllFolder_m = DllFolder_m[..(splitindex - 1)];
                }
            }
            else
            {
                // Falls back to the entry folder when no usable path was found.
                DllFolder_m = EntryFolder;
            }

            if (!string.IsNullOrWhiteSpace(DllFolder_m)
                && !DllFolder_m.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                DllFolder_m += Path.DirectorySeparatorChar.ToString();
            }

            return DllFolder_m;
        }
    }

    /// <summary>
    /// 默认配置存储路径
    /// </summary>
    public static string DefaultConfigFolder
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(DefaultConfigFolder_m))
                return DefaultConfigFolder_m;

            var firstFolder = DllFolder;
            // Falls back to the entry folder when the DLL folder is blank.
            if (string.IsNullOrWhiteSpace(DllFolder))
            {
                firstFolder = EntryFolder;
            }

            // For example, "C:\app\" becomes "C:\app\DefaultConfig\".
            DefaultConfigFolder_m = firstFolder + "DefaultConfig" + Path.DirectorySeparatorChar;

            return DefaultConfigFolder_m;
        }
    }

    /// <summary>
    /// 用户配置文件夹
    /// </summary>
    public static string ConfigFolder
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(ConfigFolder_m))
                return ConfigFolder_m;

            var firstFolder = DllFolder;
            if (string.IsNullOrWhiteSpace(DllFolder))
            {
                firstFolder = EntryFolder;
            }
            ConfigFolder_m = firstFolder + "Config" + Path.DirectorySeparatorChar;
            return ConfigFolder_m;
        }
    }

    /// <summary>
    /// 用户日志文件夹
    /// </summary>
    public static string LogFolder
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(LogFolder_m))
                return LogFolder_m;

            var firstFolder = DllFolder;
            if (string.IsNullOrWhiteSpace(DllFolder))
            {
                firstFolder = EntryFolder;
            }
            LogFolder_m = firstFolder + "Log" + Path.DirectorySeparatorChar;
            return LogFolder_m;
        }
    }
}
