namespace Gardavia.ConnectionStrings.Oracle;

/// <summary>
/// Oracle连接参数
/// </summary>
public class OracleConnection
{
    /// <summary>
    /// 获取连接字符串
    /// </summary>
    /// <param name="Server">服务器Ip或机器名</param>
    /// <param name="Port">端口号</param>
    /// <param name="Uid">用户名</param>
    /// <param name="Pwd">密码</param>
    /// <param name="dbName">服务名</param>
    public static string GetConnectionString(string Server, int Port, string Uid, string Pwd, string dbName)
    {
        return $"Data Source={Server}:{Port}/{dbName};User Id={Uid};Password={Pwd};";
    }
}
