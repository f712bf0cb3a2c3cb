/*
 * Builds Jet OLE DB connection strings for reading delimited text files: the data source is a
 * folder, and the header and format settings are filled into a fixed template.
 */
namespace Gardavia.ConnectionStrings.Textfile {
    public class OleDbConnection {
        /// <summary>
        /// 连接字符串格式
        /// {0} : datasource
        /// </summary>
        static string ConnectionStringFormat { get; set; } = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"text;HDR={1};FMT={2}\"";
        /// <summary>
        /// 生成连接字符串
        /// </summary>
        /// <param name="dataSource">文件夹</param>
        /// <returns></returns>
        public static string GetConnectionString(string dataSource)
            {
            // Defaults to HDR=Yes, so the first line is read as column names, and
            // FMT=Delimited(,), so values are split on commas.
            return GetConnectionString(dataSource, "Yes", "Delimited(,)");
            }
        /// <summary>
        /// 生成连接字符串
        /// </summary>
        /// <param name="dataSource">文件夹</param>
        /// <returns></returns>
        public static string GetConnectionString(string dataSource, string HDR, string FMT) {
            // Placeholders {0}, {1} and {2} take dataSource, HDR and FMT in that order, inserted
            // with no quoting.
            return string.Format(ConnectionStringFormat, dataSource, HDR, FMT);
            }
        }
}
