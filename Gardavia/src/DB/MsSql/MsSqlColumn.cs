using Gardavia.Extension;

namespace Gardavia.DB.MsSql
{
    public class MsSqlColumn
    {
        /// <summary>
        /// range[0,max)
        /// </summary>
        public string ColumnName { get; set; } = string.Empty;
        /// <summary>
        /// range[0,max)
        /// </summary>
        public string Caption { get; set; } = string.Empty;
        /// <summary>
        /// range[0,max)
        /// </summary>
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// SQL类型
        /// </summary>
        public MsSqlType MsSqlType { get; set; }
        /// <summary>
        /// 长度
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// 小数位数
        /// </summary>
        public int Scale { get; set; }
        /// <summary>
        /// 系统类型来自dm_exec_describe_first_result_set.TypeFrom
        /// </summary>
        public int TypeFrom { get; set; }
        /// <summary>
        /// Builds the type text and clamps Length to each type's range. A zero or negative Length
        /// means the widest form.
        /// </summary>
        public string GetMsSqlTypeString()
        {
            if (MsSqlType == MsSqlType.@decimal || MsSqlType == MsSqlType.numeric)
            {
                // Precision defaults to 38 when Length is 0 or less. For example, Length 10 with
                // Scale 2 gives decimal(10,2). Scale is written unchecked.
                return MsSqlType.GetName() + "(" + (Length <= 0 ? "38" : Length.ToString()) + "," + Scale.ToString() + ")";
            }
            else if (MsSqlType == MsSqlType.@float)
            {
                // The float mantissa is limited to 1..53. Out of range, such as 60, becomes
                // float(53).
                return MsSqlType.GetName() + "(" + (Length <= 0 || Length > 53 ? "53" : Length.ToString()) + ")";
            }
            else if (MsSqlType == MsSqlType.datetime2)
            {
                // datetime2 fractional seconds are limited to 0..7. A Length of 0 or less gives 7,
                // not 0.
                return MsSqlType.GetName() + "(" + (Length <= 0 || Length > 7 ? "7" : Length.ToString()) + ")";
            }
            else if (MsSqlType == MsSqlType.@char || MsSqlType == MsSqlType.varchar || MsSqlType == MsSqlType.binary || MsSqlType == MsSqlType.varbinary)
            {
                // Byte types hold at most 8000. Length 9000 becomes varchar(max), or char(8000) for
                // the fixed-length types, which have no max form.
                return MsSqlType.GetName() + "(" + (Length <= 0 || Length > 8000 ? (MsSqlType == MsSqlType.@char || MsSqlType == MsSqlType.binary ? "8000" : "max") : Length.ToString()) + ")";
            }
            else if (MsSqlType == MsSqlType.nchar || MsSqlType == MsSqlType.nvarchar)
            {
                // Unicode types hold half that, 4000 characters, because each character takes two
                // bytes; nchar has no max form, so its widest is nchar(4000).
                return MsSqlType.GetName() + "(" + (Length <= 0 || Length > 4000 ? (MsSqlType == MsSqlType.nchar ? "4000" : "max") : Length.ToString()) + ")";
            }
            else
                return MsSqlType.GetName() ?? "nvarchar(max)";
        }
        public string GetColumnDefineString()
        {
            // The name is bracketed as written. A ']' inside ColumnName is not escaped.
            return '[' + ColumnName + "] " + GetMsSqlTypeString();
        }
    }
}
