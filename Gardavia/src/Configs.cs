/*
 * Caches configuration objects by name inside a process-wide singleton. The first request for a
 * name creates the given config type by reflection and loads it. The object is stored only when
 * loading succeeds, and later requests return the stored object.
 */
using Gardavia.Configuration;
using System.Collections.Concurrent;

namespace Gardavia;

public class Configs : ISingleton<Configs>
{
    public static Configs Instance => GlobalObject.GetOrAddSingleton<Configs>();

    public Configs Init()
    {
        return this;
    }

    public ConfigBase? GetConfig(string configName, string type = "Gardavia.Configuration.JsonConfig")
    {
        if (CachedConfigs.TryGetValue(configName, out var theConfig))
        {
            return theConfig;
        }
        var objType = Type.GetType(type);
        // If the type name does not resolve, or resolves to something that is not a ConfigBase,
        // the call throws.
        if (objType == null || Activator.CreateInstance(objType) is not ConfigBase c)
        {
            throw new Exception("未实现此配置类: type = " + type);
        }
        theConfig = c;
        theConfig.ConfigName = configName;
        // Load is awaited synchronously through Result. A failed load returns null and is not
        // cached, so the next call tries again. If another thread stored the name first, the
        // update delegate keeps that existing object and returns it.
        return theConfig.Load().Result
            ? CachedConfigs.AddOrUpdate(configName, theConfig, (_, v) => v)
            : null;
    }

    public ConfigBase? this[string configName, string type = "Gardavia.Configuration.JsonConfig"]
        => GetConfig(configName, type);
    #region 快捷方式

    private ConcurrentDictionary<string, ConfigBase> CachedConfigs { get; } = new();

    public ConfigBase? AppSettings => this["appsettings.json"];

    public ConfigBase? AppConfig => this["AppConfig.json"];

    #endregion
}
