namespace Gardavia.ConnectionStrings.SQLite
{
    /// <summary>
    /// SQLite连接参数
    /// </summary>
    public class SQLiteConnection
    {
        /// <summary>
        /// eg:Data Source=f:\\db\\test.db"
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static string GetConnectionString(string FilePath, string? Pwd = null)
        {
            // Version=3 is always emitted. Password is appended only when Pwd has visible text, so
            // a blank Pwd gives just Data Source=a.db;Version=3;.
            var format = "Data Source={0};Version=3;";
            if (!string.IsNullOrWhiteSpace(Pwd)) format += "Password={1};";
            return string.Format(format, FilePath, Pwd);
        }
        /// <summary>
        /// 获取连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetConnectionString() 
        {
            return GetConnectionString(this.FilePath, this.Pwd);
        }

        /// <summary>
        /// 磁盘路径
        /// </summary>
        public string FilePath { get; set; } = string.Empty;
        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd { get; set; } = string.Empty;
    }
}
