/*
 * Builds Entity Framework 6 entity connection strings that point the model metadata at embedded
 * .csdl, .ssdl and .msl resources and wrap a provider connection string. The static method does
 * the formatting, and the instance method passes its own properties to it.
 */
namespace Gardavia.ConnectionStrings.EF6
{
    /// <summary>
    /// EF6连接参数
    /// </summary>
    public class EntryConnection
    {
        /// <summary>
        /// 连接EF6。Visual Studio 默认约定“.csdl|.ssdl|.msl”，解决内置上下文的DBProvider疑难杂症。
        /// </summary>
        /// <param name="ResName">实体资源名称</param>
        /// <param name="DBConnectionString">连接字符串</param>
        /// <param name="DBProvider">数据库提供程序名称，默认：System.Data.SqlClient</param>//System.Data.SqlClient 或 MySql.Data.MySqlClient
        /// <param name="MultipleActiveResultSets">启用MultipleActiveResultSets不然批量操作时会报错https://forums.asp.net/t/2051117.aspx?There+is+already+an+open+DataReader+associated+with+this+Connection/Command </param>
        /// <returns></returns>
        public static string GetConnectionString(string ResName, string DBConnectionString, string? DBProvider = null, bool MultipleActiveResultSets = false)
        {
            // A null, empty or whitespace provider falls back to System.Data.SqlClient.
            if (string.IsNullOrWhiteSpace(DBProvider)) DBProvider = "System.Data.SqlClient";
            return $"metadata=res://*/{ResName}.csdl|res://*/{ResName}.ssdl|res://*/{ResName}.msl;provider={DBProvider};provider connection string='{DBConnectionString.Trim().TrimEnd(';')};MultipleActiveResultSets={MultipleActiveResultSets};'";
        }
        /// <summary>
        /// 数据库提供程序名称
        /// </summary>
        public string? DBProvider { get; set; }
        /// <summary>
        /// 获取连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString() 
        {
            return GetConnectionString(ResName, DBConnectionString, DBProvider, MultipleActiveResultSets);
        }
        /// <summary>
        /// 实体资源名称
        /// </summary>
        public string ResName { get; set; } = string.Empty;

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string DBConnectionString { get; set; } = string.Empty;
        /// <summary>
        /// 启用MultipleActiveResultSets不然批量操作时会报错https://forums.asp.net/t/2051117.aspx?There+is+already+an+open+DataReader+associated+with+this+Connection/Command 
        /// </summary>
        public bool MultipleActiveResultSets { get; set; } = false;
    }
}
