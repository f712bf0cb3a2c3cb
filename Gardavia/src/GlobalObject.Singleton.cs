/*
 * Two per-type maps used by GetOrAddSingleton: one holds a lock object for each type and the other
 * holds the instances already created.
 */
using System.Collections.Concurrent;

namespace Gardavia;

public static partial class GlobalObject
{
    private static readonly ConcurrentDictionary<Type, object> LockObjects_Singleton_m = new();
    private static readonly ConcurrentDictionary<Type, object> SingletonInstances_m = new();
}
