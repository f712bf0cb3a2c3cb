/*
 * Reads a required default XML file overridden by an optional user file. Set is inherited, so it
 * changes values only in memory and writes nothing back.
 */
using Microsoft.Extensions.Configuration;

namespace Gardavia.Configuration
{
    public class XmlConfig : FileConfig
    {
        public override Task<bool> Load(bool reloadOnChange = false)
        {
            Configuration_m = new ConfigurationBuilder()
                .AddXmlFile(DefaultFilePath_m, optional: false, reloadOnChange: reloadOnChange)
                .AddXmlFile(UserFilePath_m, optional: true, reloadOnChange: reloadOnChange)
                .Build();
            return Task.FromResult(true);
        }
    }
}
