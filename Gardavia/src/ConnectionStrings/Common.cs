/*
 * Builds a database connection string for MySQL, Oracle or SQL Server. It fills in a default
 * database name when none is given, hands off to the product-specific builder, and then appends
 * any extra option text.
 */
namespace Gardavia.ConnectionStrings {
    public class Common {
        /// <summary>
        /// 生成相应数据库的连接字符串
        /// </summary>
        /// <param name="p">数据库产品类型</param>
        /// <param name="Server">IP 或 机器名</param>
        /// <param name="Port">端口号</param>
        /// <param name="Uid">登录帐户</param>
        /// <param name="Pwd">密码</param>
        /// <param name="dbName">数据库名</param>
        /// <param name="Option">附加选项</param>
        /// <param name="AppName">应用程序名</param>
        /// <returns>数据库连接字符串</returns>
        public static string GetConnectionString(DBProduct p, string Server, int Port, string Uid, string Pwd, string dbName = "", string Option = "", string AppName = "") {
            // A blank or whitespace dbName falls back to a per-product default: "mysql" for MySql,
            // "orcl" for Oracle and "master" for any other product.
            if (string.IsNullOrWhiteSpace(dbName))
                dbName = (p == DBProduct.MySql ? "mysql" : (p == DBProduct.Oracle ? "orcl" : "master"));
            // Any product other than MySql or Oracle goes to the SQL Server builder, which is the
            // only one that receives AppName.
            var str = p == DBProduct.MySql
                ? MySql.MySqlConnection.GetConnectionString(Server, Port, Uid, Pwd, dbName)
                : (p == DBProduct.Oracle
                    ? Oracle.OracleConnection.GetConnectionString(Server, Port, Uid, Pwd, dbName)
                    : SQLServer.SqlConnection.GetConnectionString(Server, Port, Uid, Pwd, dbName, false, AppName));
            // Option is appended as-is with no separator added, so any delimiter must be part of
            // Option itself.
            if (!string.IsNullOrEmpty(Option))
                str += Option;
            return str;
        }
    }
}
