/*
 * Maps a type name to an MsSqlType, returned as a dynamic object whose TypeFrom records how the
 * match was made. TypeFrom is 0 when nothing matched and the type stays nvarchar, 1 when ParseName
 * accepted the lowercased name, and 2 when one of the aliases matched. A later alias match
 * overrides the ParseName result.
 */
using Gardavia.Extension;
using System.Dynamic;

namespace Gardavia.DB.MsSql
{
    public class MsSqlTypeParser
    {
        public static dynamic FromName(string strMsSqlType)
        {
            dynamic result = new ExpandoObject();
            result.MsSqlType = MsSqlType.nvarchar;
            result.TypeFrom = 0;
            // If ParseName throws, the assignment never happens, so MsSqlType keeps nvarchar.
            try { result.MsSqlType = strMsSqlType.ToLower().ParseName<MsSqlType>(); result.TypeFrom = 1; }
            catch { result.TypeFrom = 0; }
            try
            {
                // StartsWith is case-sensitive, unlike the other checks, so "boolean" maps to bit
                // but "Bool" does not.
                if (strMsSqlType.StartsWith("bool"))
                {
                    result.MsSqlType = MsSqlType.bit;
                    result.TypeFrom = 2;
                }
                else if ("byte".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    result.MsSqlType = MsSqlType.tinyint;
                    result.TypeFrom = 2;
                }
                else if ("short".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    result.MsSqlType = MsSqlType.smallint;
                    result.TypeFrom = 2;
                }
                else if ("long".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    result.MsSqlType = MsSqlType.bigint;
                    result.TypeFrom = 2;
                }
                else if ("string".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    result.MsSqlType = MsSqlType.nvarchar;
                    result.TypeFrom = 2;
                }
                else if ("GUID".Equals(strMsSqlType, System.StringComparison.OrdinalIgnoreCase))
                {
                    result.MsSqlType = MsSqlType.uniqueidentifier;
                    result.TypeFrom = 2;
                }
            }
            catch { result.TypeFrom = 0; }
            return result;
        }
    }
}
