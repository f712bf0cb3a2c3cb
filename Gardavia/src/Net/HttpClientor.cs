/*
 * Holds one HttpClient for the whole process: Instance returns the singleton kept by GlobalObject,
 * and Client creates the underlying HttpClient on first use. _httpClient is static and is filled
 * under a static lock, so every HttpClientor instance, subclasses included, hands out the same
 * client. CacheDisabled edits that client's default headers, so it changes Cache-Control for every
 * request sent through it.
 */
namespace Gardavia.Net
{
    /// <summary>
    /// http/https 连接 提供全局完全公用的 HttpClient 类 如无特殊必须请不要继承此类使用
    /// </summary>
    public class HttpClientor : ISingleton<HttpClientor>
    {
        private static HttpClient? _httpClient;
        //httpclient 共用实例
        //不要使用using或者HttpClient.Dispose() 这样会关闭连接
        public static HttpClientor Instance => GlobalObject.GetOrAddSingleton<HttpClientor>();

        /// <summary>
        /// 初始化
        /// </summary>
        public virtual HttpClientor Init()
        {
            return this;
        }

        /// <summary>
        /// 网页请求客户端
        /// </summary>
        public HttpClient Client => _lazyClient.Value;

        private readonly Lazy<HttpClient> _lazyClient = new(() =>
        {
            lock(LockObj)
            {
                // The ??= keeps the first client ever created, so a later instance's Lazy returns
                // that same object.
                _httpClient ??= new();
                return _httpClient;
            }
        });
        
        private static readonly object LockObj = new();

        /// <summary>
        /// 是否禁用缓存
        /// </summary>
        protected bool CacheDisabled_m = false;
        
        /// <summary>
        /// 禁用缓存
        /// </summary>
        public bool CacheDisabled
        {
            get { return CacheDisabled_m; }
            set
            {
                // Returning when the value is unchanged keeps a second set to true from adding a
                // duplicate no-cache value.
                if (CacheDisabled_m == value) return;
                if (value)
                {//禁用缓存
                    Client.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
                }
                else
                {//启用缓存
                    if (Client.DefaultRequestHeaders.Contains("Cache-Control"))
                    {
                        Client.DefaultRequestHeaders.Remove("Cache-Control");
                    }
                }
                CacheDisabled_m = value;
            }
        }
    }
}
