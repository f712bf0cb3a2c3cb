using Gardavia.Extension;
using System.Dynamic;

namespace Gardavia.DB.MsSql
{
    /// <summary>
    /// Maps a type name to a SQL Server column type and records in TypeFrom how it was found: 0
    /// default nvarchar, 1 enum name match, 2 alias such as "bool" or "long".
    /// </summary>
    public class MsSqlTypeParser
    {
        public static dynamic FromName(string strMsSqlType)
        {
            dynamic dy = new ExpandoObject();
            dy.MsSqlType = MsSqlType.nvarchar;
            dy.TypeFrom = (int)0;
            // The name is lowercased before enum parsing; if parsing fails, nvarchar with TypeFrom
            // 0 stays.
            try { dy.MsSqlType = strMsSqlType.ToLower().ParseName<MsSqlType>(); dy.TypeFrom = (int)1; }
            catch { dy.TypeFrom = (int)0; }
            try
            {
                // Aliases run after the enum parse and override it. The "bool" prefix check is
                // case-sensitive, unlike the other aliases.
                if (strMsSqlType.StartsWith("bool"))
                {
                    dy.MsSqlType = MsSqlType.bit;
                    dy.TypeFrom = (int)2;
                }
                else if ("byte".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    dy.MsSqlType = MsSqlType.tinyint;
                    dy.TypeFrom = (int)2;
                }
                else if ("short".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    dy.MsSqlType = MsSqlType.smallint;
                    dy.TypeFrom = (int)2;
                }
                else if ("long".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    dy.MsSqlType = MsSqlType.bigint;
                    dy.TypeFrom = (int)2;
                }
                else if ("string".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    dy.MsSqlType = MsSqlType.nvarchar;
                    dy.TypeFrom = (int)2;
                }
                else if ("GUID".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    dy.MsSqlType = MsSqlType.uniqueidentifier;
                    dy.TypeFrom = (int)2;
                }
            }
            catch { dy.TypeFrom = (int)0; }
            return dy;
        }
    }
}
