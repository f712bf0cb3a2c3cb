/*
 * Creates and caches one instance per singleton type. A lock object per type keeps two threads
 * from building the same singleton at once, while different types do not block each other.
 */
namespace Gardavia;

/// <summary>
/// 全局对象集合
/// </summary>
public static partial class GlobalObject
{
    /// <summary>
    /// 使用工厂创建指定类型的单例对象
    /// </summary>
    /// <typeparam name="T">单例类型</typeparam>
    /// <param name="factory">工厂函数</param>
    /// <returns>创建的单例对象</returns>
    public static T GetOrAddSingleton<T>(Func<T>? factory = null) where T : class, ISingleton<T>, new()
    {
        var lockObj = LockObjects_Singleton_m.GetOrAdd(typeof(T), _ => new object());

        lock (lockObj)
        {
            if (SingletonInstances_m.TryGetValue(typeof(T), out var obj))
                return (obj as T)!;

            // A factory that returns null also falls back to new T(). The stored object is
            // whatever Init returns, not the freshly built object itself.
            var instance = (factory?.Invoke() ?? new()).Init();

            // Under the lock the key cannot already be present, so this add always succeeds.
            SingletonInstances_m.TryAdd(typeof(T), instance);

            return instance;
        }
    }

    /// <summary>
    /// 具名的单例对象
    /// </summary>
    public static Dictionary<string, object> NamedInstances { get; } = new();
}

/// <summary>
/// 单例基类
/// </summary>
/// <typeparam name="T">单例类型</typeparam>
public interface ISingleton<out T>
{
    /// <summary>
    /// GetOrAddSingleton calls this once per type, before the instance is stored.
    /// </summary>
    T Init();

#pragma warning disable S2743 // Static fields should not be used in generic types
    /// <summary>
    /// Static abstract, so each implementing type must provide its own static Instance accessor.
    /// </summary>
    public static abstract T Instance { get; }
#pragma warning restore S2743 // Static fields should not be used in generic types
}
