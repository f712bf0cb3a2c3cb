namespace Gardavia.Configuration
{
    /// <summary>
    /// Base for settings stores that are addressed by path strings such as Section:Key. Subclasses
    /// decide how Get reads values and how Set stores them.
    /// </summary>
    public abstract class ConfigBase
    {
        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> Load(bool reloadOnChange = false);

        /// <summary>
        /// 配置文件路径
        /// </summary>
        public virtual string FilePath { get; set; } = string.Empty;
        /// <summary>
        /// 配置名称
        /// </summary>
        public virtual string ConfigName { get; set; } = string.Empty;
        /// <summary>
        /// 读取对应节点的配置
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public abstract Task<string> Get(string path);
        /// <summary>
        /// 读取对应节点的配置并转换为指定类型，eg:Get&lt;string&gt;("OC_PHP:BasePath")
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public async Task<T> Get<T>(string path)
        {
            var str = await Get(path);
            // Only Item1 of the tuple from Cast.TryChangeTypeT is returned to the caller.
            return Cast.TryChangeTypeT<T>(str).Item1;
        }
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="path"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public abstract Task<string> Set(string path, string value);
    }
}
