/*
 * Sets up SQLite database files and tables. CreateDBIfNotExists makes the folder and an empty
 * database file. CreateTableIfNotExists runs the DDL only when sqlite_master has no table of that
 * name, then runs the seed DML only when the table holds no rows. One command object is reused for
 * the check, the DDL and the seed.
 */
using Gardavia.Extension;
using System.IO;
using System.Data.SQLite;

namespace Gardavia.DB.SQLite
{
    /// <summary>
    /// SQLite元素据处理类
    /// </summary>
    public static class Meta
    {
        /// <summary>
        /// 创建指定物理文件的库
        /// </summary>
        /// <param name="FilePath"></param>
        public static bool CreateDBIfNotExists(string FilePath)
        {
            var folder = Path.GetDirectoryName(FilePath);
            // A bare file name such as data.db yields an empty folder, meaning the current
            // directory, so no folder is created.
            if (!string.IsNullOrWhiteSpace(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // An existing file is left untouched and false is returned; true means a new file was
            // created.
            if (File.Exists(FilePath))
            {
                return false;
            }
            SQLiteConnection.CreateFile(FilePath);
            return true;
        }
        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="TableName"></param>
        /// <param name="ddl">不带特定参数如：autoincrement、default current_time等</param>
        /// <param name="dmlInit"></param>
        public static void CreateTableIfNotExists(string FilePath, string TableName, string ddl, string? dmlInit = null)
        {
            var cnnstr = Gardavia.ConnectionStrings.SQLite.SQLiteConnection.GetConnectionString(FilePath);
            using var cnn = new SQLiteConnection(cnnstr);
            cnn.Open_Ensure();
            var cmd = new SQLiteCommand(@"SELECT COUNT(*) FROM sqlite_master where type='table' and name=@TableName", cnn);
            cmd.Parameters.AddWithValue("@TableName", TableName);
            // The DDL runs only when the table is absent, so later edits to ddl have no effect on
            // an existing table.
            if (System.Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                // Parameters are cleared so that the following statements run without the leftover
                // @TableName binding.
                cmd.Parameters.Clear();
                cmd.CommandText = ddl;
                cmd.ExecuteNonQuery();
            }
            cmd.Parameters.Clear();
            if (string.IsNullOrWhiteSpace(dmlInit))
            {
                return;
            }
            // The name is quoted as an identifier with inner quotes doubled, so my"t becomes
            // "my""t".
            cmd.CommandText = $@"SELECT COUNT(*) FROM ""{TableName?.Replace("\"", "\"\"")}""";
            // Seeding happens only into an empty table, so repeated calls insert the initial rows
            // once.
            if (System.Convert.ToInt32(cmd.ExecuteScalar()) != 0)
            {
                return;
            }
            cmd.CommandText = dmlInit;
            cmd.ExecuteNonQuery();
        }
    }
}
