using System;
using MySql.Data.MySqlClient;
using Gardavia.Extension;
using System.Data;

namespace Gardavia.Extension
{
    /// <summary>
    /// 扩展类.
    /// </summary>
    public static class Ext_MySql
    {
        /// <summary>
        /// 将 DbType 转换为 MySqlDbType.
        /// </summary>
        /// <param name="me">此 DbType 类型的转换值.</param>
        public static MySqlDbType ConvertToMySqlDbType(this DbType me) { return DB_MySql.GetMySqlDbType(me); }
        /// <summary>
        /// 将 MySqlDbType 转换为 DbType.
        /// </summary>
        /// <param name="me">此 MySqlDbType 类型的转换值.</param>
        public static DbType ConvertToDbType(this MySqlDbType me) { return DB_MySql.GetDbType(me); }
        /// <summary>
        /// 获取对应 C# 类型。
        /// </summary>
        /// <param name="me">此类型的信息.</param>
        public static Type ConvertToCSType(this MySqlDbType me) { return DB_MySql.GetCSType(me); }
        /// <summary>
        /// 将 C# 类型转换为 MySqlDbType。
        /// </summary>
        /// <param name="me">此类型的信息.</param>
        public static MySqlDbType ConvertToMySqlDbType(this Type me) { return DB_MySql.GetMySqlDbType(me); }
    }
}
