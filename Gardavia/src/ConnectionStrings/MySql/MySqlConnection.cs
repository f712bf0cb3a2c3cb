namespace Gardavia.ConnectionStrings.MySql;

    /// <summary>
    /// mysql连接参数
    /// </summary>
public class MySqlConnection
{
 
    /// <summary>
    /// 创建连接
    /// </summary>
    /// <param name="Server">服务器Ip</param>
    /// <param name="Port">端口号</param>
    /// <param name="Uid">用户名</param>
    /// <param name="Pwd">密码</param>
    /// <param name="dbName">数据库名</param>
    /// <param name="Option">其他选项</param>
    /// <returns></returns>
    public static System.Data.Common.DbConnection CreateConnection(string Server, int Port = 3306, string Uid = "root", string Pwd = "", string dbName = "mysql", string Option = "")
    {
        // The connection is returned unopened; the caller opens and disposes it. The string itself
        // comes from Common.GetConnectionString with these arguments.
        return new global::MySql.Data.MySqlClient.MySqlConnection()
        {
            ConnectionString = Common.GetConnectionString(DBProduct.MySql, Server, Port, Uid, Pwd, dbName, Option, "")
        };
    }

    /// <summary>
    /// 获取连接字符串
    /// </summary>
    /// <param name="IP"></param>
    /// <param name="Port"></param>
    /// <param name="Uid"></param>
    /// <param name="Pwd"></param>
    public static string GetConnectionString(string IP, int Port, string Uid, string Pwd)
    {
        // Without a database name, the database is the literal name MySql.
        return GetConnectionString(IP, Port, Uid, Pwd, "MySql");
    }
    /// <summary>
    /// 获取连接字符串
    /// </summary>
    /// <param name="IP"></param>
    /// <param name="Port"></param>
    /// <param name="Uid"></param>
    /// <param name="Pwd"></param>
    public static string GetConnectionString(string IP, int Port, string Uid, string Pwd, string dbName)
    {
        return $"Server={IP};Port={Port};Uid={Uid};Pwd={Pwd};Database={dbName};";
    }
    /// <summary>
    /// 获取连接字符串
    /// </summary>
    /// <param name="IP"></param>
    /// <param name="Port"></param>
    /// <param name="Uid"></param>
    /// <param name="Pwd"></param>
    /// <param name="Option"></param>
    public static string GetConnectionString(string IP, int Port, string Uid, string Pwd, string dbName, string Option)
    {
        string rtn = GetConnectionString(IP, Port, Uid, Pwd, dbName);
        // Option is appended right after the trailing ';', so it should be key=value pairs that
        // each end in ';'.
        rtn += Option;

        return rtn;
    }
    /// <summary>
    /// 获取连接字符串
    /// </summary>
    /// <returns></returns>
    public string GetConnectionString() 
    {
        // Leaves out host and port when IP is empty. Uid and Pwd are always written, even when
        // empty.
        string rtn = string.Empty;
        if(!string.IsNullOrEmpty(IP)){
            rtn += $"Server={IP};Port={Port};";
        }
        rtn += $"Uid={Uid};Pwd={Pwd};";
        if (!string.IsNullOrEmpty(DBName))
        {
            rtn = rtn + "Database=" + DBName + ";";
        }
        if (!string.IsNullOrEmpty(Option))
        {
            rtn += Option;
        }
        return rtn;
    }
    /// <summary>
    /// 数据库服务器Ip或可以访问的域名
    /// </summary>
    public string IP { get; set; } = string.Empty;
    /// <summary>
    /// 数据库服务器Ip对应的端口
    /// </summary>
    public int Port { get; set; } = 3306;
    /// <summary>
    /// 用户名
    /// </summary>
    public string Uid { get; set; } = string.Empty;
    /// <summary>
    /// 数据库名
    /// </summary>
    public string DBName { get; set; } = string.Empty;
    /// <summary>
    /// 密码
    /// </summary>
    public string Pwd { get; set; } = string.Empty;
    /// <summary>
    /// 其他选项
    /// </summary>
    public string Option { get; set; } = string.Empty;
}
