/*
 * Loads a required default JSON file overlaid by an optional user file. Set then writes the whole
 * merged configuration out to the user file, so later loads pick up the change.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Gardavia.Configuration
{
    public class JsonConfig : FileConfig
    {
        public override Task<bool> Load(bool reloadOnChange = false)
        {
            // A source added later wins, so keys in the user file override the default. Because
            // the default file is not optional, Build throws when it is missing.
            Configuration_m = new ConfigurationBuilder()
                .AddJsonFile(DefaultFilePath_m, optional: false, reloadOnChange: reloadOnChange)
                .AddJsonFile(UserFilePath_m, optional: true, reloadOnChange: reloadOnChange)
                .Build();
            return Task.FromResult(true);
        }

        public override async Task<string> Set(string path, string value)
        {
            await base.Set(path, value);
            // The default file is read again on every Set, from the folder Load read it from. If it
            // parses to null, nothing is written, but the in-memory value has already changed.
            var defaultConfig = await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, DefaultFilePath_m));
            var defaultJObject = JsonConvert.DeserializeObject<JObject>(defaultConfig);
            if (defaultJObject == null) return value;

            // AsEnumerable yields flattened keys such as Section:Name, so each one is written as a
            // top-level property with that colon name. Its value is a JSON string.
            foreach (var item in Configuration_m.AsEnumerable())
            {
                if (defaultJObject.ContainsKey(item.Key))
                {
                    defaultJObject[item.Key] = (JToken)item.Value;
                }
                else
                {
                    defaultJObject.Add(item.Key, (JToken)item.Value);
                }
            }
            // Creates the user file's folder first, because WriteAllTextAsync does not create
            // missing directories.
            Directory.CreateDirectory(Path.GetDirectoryName(UserFilePath_m)!);
            await File.WriteAllTextAsync(UserFilePath_m, JsonConvert.SerializeObject(defaultJObject), System.Text.Encoding.UTF8);
            return value;
        }
    }
}
