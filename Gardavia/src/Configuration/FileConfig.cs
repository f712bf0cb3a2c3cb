/*
 * Forms the base for file configurations that layer a user file over a default file. Setting
 * ConfigName derives both paths, and Get and Set read and write the built configuration in memory
 * only. Subclasses build Configuration_m in Load; before that, Get returns an empty string and Set
 * changes nothing.
 */
using Microsoft.Extensions.Configuration;
namespace Gardavia.Configuration
{
    public abstract class FileConfig : ConfigBase
    {
        /// <summary>
        /// 配置项
        /// </summary>
        protected IConfigurationRoot Configuration_m { get; set; }

        /// <summary>
        /// 默认配置项
        /// </summary>
        protected string DefaultFilePath_m { get; set; }
        /// <summary>
        /// 用户配置项
        /// </summary>
        protected string UserFilePath_m { get; set; }
        public override string ConfigName
        {
            get => base.ConfigName;
            set
            {
                base.ConfigName = value;
                DefaultFilePath_m = value;
                // Only appsettings.json keeps its bare name. A name such as app.json becomes
                // DefaultConfigFolder plus "app.json" by plain concatenation, and the user path is
                // formed the same way from ConfigFolder.
                if (!"appsettings.json".Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    DefaultFilePath_m = GlobalObject.DefaultConfigFolder + value;
                }
                UserFilePath_m = GlobalObject.ConfigFolder + value;
            }
        }

        public override Task<string> Get(string path)
        {
            string rtn = string.Empty;
            if (Configuration_m != null)
            {
                // The configuration indexer returns null for a missing key.
                rtn = Configuration_m[path];
            }
            return Task.FromResult(rtn);
        }

        public override Task<string> Set(string path, string value)
        {
            if (Configuration_m == null) return Task.FromResult(value);
            Configuration_m[path] = value;
            return Task.FromResult(value);
        }
    }
}
