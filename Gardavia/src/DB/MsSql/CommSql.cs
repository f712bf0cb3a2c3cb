/*
 * Holds SQL Server query strings as static fields. PARSENAME counts parts from the right, so for a
 * version of 15.0.2000.5 part 4 gives 15 and part 3 gives 0. ExistsTable returns a user table's
 * object id, or NULL when absent.
 */
namespace Gardavia.DB.MsSql
{
    /// <summary>
    /// The instance carries no state; callers use the static fields.
    /// </summary>
    public class CommSQL
    {
        public CommSQL() { }
        /// <summary>
        /// 产品主版本
        /// </summary>
        public static readonly string ProductMajorVersion = "SELECT PARSENAME(Convert(nvarchar,SERVERPROPERTY('ProductVersion')),4)";
        /// <summary>
        /// 产品次版本
        /// </summary>
        public static readonly string ProductMinorVersion = "SELECT PARSENAME(Convert(nvarchar,SERVERPROPERTY('ProductVersion')),3)";
        /// <summary>
        /// 判断表是否存在并返回objectid
        /// </summary>
        public static readonly string ExistsTable = "SELECT object_id(@TableName, 'U')";
        /// <summary>
        /// Gardavia_NewID
        /// </summary>
        public static readonly string Gardavia_NewID = "EXEC dbo.Gardavia_NewID";
    }
}
