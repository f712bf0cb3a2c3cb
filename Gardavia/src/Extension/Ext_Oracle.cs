/*
 * Extension methods that map between DbType, OracleDbType and CLR Type values by forwarding each
 * call to DB_Oracle, plus a factory for an Oracle connection. The mapping methods hold no logic of
 * their own, so their results follow DB_Oracle.
 */
using Gardavia.ConnectionStrings;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Data.Common;

namespace Gardavia.Extension
{
    public static class Ext_Oracle
    {
        /// <summary>
        /// 转换DbType到OracleDbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static OracleDbType ConvertToOracleDbType(this DbType me)
        {
            return DB_Oracle.GetOracleDbType(me);
        }

        /// <summary>
        /// 转换OracleDbType到DbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static DbType ConvertToDbType(this OracleDbType me)
        {
            return DB_Oracle.GetDbType(me);
        }

        /// <summary>
        /// 转换OracleDbType到CSType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static Type ConvertToCSType(this OracleDbType me)
        {
            return DB_Oracle.GetCSType(me);
        }

        /// <summary>
        /// 转换CSType到OracleDbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static OracleDbType ConvertToOracleDbType(this Type me)
        {
            return DB_Oracle.GetOracleDbType(me);
        }

        public static DbConnection CreateOracleConnection(string Server = "localhost", int Port = 1521,
            string Uid = "root", string Pwd = "", string dbName = "orcl")
        {
            // The connection is only created and given its connection string here; the caller must
            // open it and dispose of it.
            DbConnection connection = new OracleConnection();
            // The two trailing empty arguments are passed to Common.GetConnectionString unchanged,
            // along with the Oracle product and the given server, port, user, password and
            // database name.
            connection.ConnectionString = Common.GetConnectionString(DBProduct.Oracle, Server, Port, Uid, Pwd, dbName, "", "");
            return connection;
        }
    }
}
