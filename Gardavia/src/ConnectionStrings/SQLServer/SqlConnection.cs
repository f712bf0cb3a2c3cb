namespace Gardavia.ConnectionStrings.SQLServer;

/// <summary>
/// SQL Server连接参数
/// </summary>
public class SqlConnection
{
    /// <summary>
    /// 获取连接字符串
    /// </summary>
    /// <param name="Server">服务器Ip或机器名</param>
    /// <param name="Port">端口号</param>
    /// <param name="Uid">用户名</param>
    /// <param name="Pwd">密码</param>
    /// <param name="dbName">数据库名</param>
    /// <param name="IntegratedSecurity">是否使用Windows集成身份验证</param>
    /// <param name="AppName">应用程序名</param>
    public static string GetConnectionString(string Server, int Port, string Uid, string Pwd, string dbName, bool IntegratedSecurity, string AppName)
    {
        string rtn = $"Server={Server},{Port};Database={dbName};User ID={Uid};Password={Pwd};Integrated Security={IntegratedSecurity};";
        if (!string.IsNullOrEmpty(AppName))
            rtn += $"Application Name={AppName};";
        return rtn;
    }
}
