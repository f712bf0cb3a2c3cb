/*
 * Renders CLR values as SQL literal text and parses literals back, and adds helpers for ADO.NET
 * commands, parameters, connections and adapters. ConvertToSqlON dispatches on the runtime value:
 * the object overloads choose a DbType through DBBase, then pass value types, strings and byte
 * arrays to their own overloads, which quote, escape and prefix as that DbType requires. ExportSql
 * joins those literals into row tuples and INSERT text, and TryParseSqlON guesses a literal's type
 * with GuessDbType before parsing it. Provider adapter and command types are found by rewriting a
 * type name within its own assembly.
 */
#region
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Gardavia.DB;
#endregion

namespace Gardavia.Extension;

/// <summary> 关系型数据库扩展基础(.NET类型 <-> 数据库类型) </summary>
public static partial class Ext_DB
{
    #region .NET类型 和 数据库类型 对等转换
    /// <summary> 转换为CS类型 </summary>
    public static Type ConvertToCSType(this DbType me) =>
        DBBase.GetCSType(me);

    /// <summary> 转换为数据库类型 </summary>
    public static DbType ConvertToDbType(this Type me) =>
        DBBase.GetDbType(me);
    #endregion

    #region SQL转义
    /// <summary>
    /// Matches each CR or LF character separately, so a CRLF pair counts as two matches.
    /// </summary>
    [GeneratedRegex(@"\r|\n", RegexOptions.IgnoreCase | RegexOptions.Compiled, "zh-CN")]
    private static partial Regex Reg_NL();

    [GeneratedRegex(@"\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled, "zh-CN")]
    private static partial Regex Reg_s();

    /// <summary>
    /// With Multiline set, this matches a line whose whole text is GO in any letter case.
    /// </summary>
    [GeneratedRegex("^GO$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled, "zh-CN")]
    private static partial Regex Reg_GO();

    /// <summary>
    /// Matches GO only when a line break or semicolon sits on both sides of it, for example ;GO
    /// followed by a newline.
    /// </summary>
    [GeneratedRegex(@"(\r|\n|;)GO(;|\r|\n)", RegexOptions.IgnoreCase | RegexOptions.Compiled, "zh-CN")]
    private static partial Regex Reg_GONL();

    /// <summary> 是否可能遭受 SQL 注入 </summary>
    public static bool MaybeSqlInjection(this string me)
    {
        if (string.IsNullOrWhiteSpace(me))
        { return false; }
        // Blank input has already returned false; otherwise a single apostrophe anywhere, or a
        // separator-enclosed GO, flags the text.
        return me.Contains('\'') || Reg_GONL().IsMatch(me);
    }

    /// <summary> 抹除 SQL 注入 </summary>
    public static string EraseSqlInjection(this string me, bool RemoveNewLine = false, bool RemoveWhiteSpaces = false)
    {
        if (string.IsNullOrEmpty(me))
        { return me; }
        // GO lines are removed before newlines are, because removing newlines first would merge a
        // GO line with its neighbours and ^GO$ would no longer match.
        me = Reg_GO().Replace(me, string.Empty);
        if (RemoveNewLine)
        {
            me = Reg_NL().Replace(me, string.Empty);
        }
        // Both exits end by doubling apostrophes and then deleting semicolons; they differ only in
        // whether the whitespace pass runs. For example, with both flags set, "a b;c'd" becomes
        // "ab;c'd" and then "abc''d".
        if (!RemoveWhiteSpaces)
        { return me.Replace("'", "''").Replace(";", string.Empty); }
        me = Reg_s().Replace(me, string.Empty);
        return me.Replace("'", "''").Replace(";", string.Empty);
    }

    /// <summary> 作为 ms sql 名 </summary>
    public static string AsNameInMsSql(this string me) =>
        me.EraseSqlInjection(true, true);
    #endregion

    #region int/double
    /// <summary> 转换为 SQL-ON 赋值串 </summary>
    /// <param name="me">数值</param>
    /// <param name="DbT">数据库类型</param>
    public static string ConvertToSqlON(this ValueType me, DbType DbT)
    {
        // bool and byte are widened to int and re-dispatched, so true with DbType.Boolean renders
        // as 1, and the same true with DbType.String becomes N'1'.
        if (me is bool || me is byte)
        {
            return Convert.ToInt32(me).ConvertToSqlON(DbT);
        }
        switch (DbT)
        {
            case DbType.Boolean:
            case DbType.Byte:
            case DbType.SByte:
            case DbType.Currency:
            case DbType.Decimal:
            case DbType.Double:
            case DbType.Int16:
            case DbType.Int32:
            case DbType.Int64:
            case DbType.Single:
            case DbType.UInt16:
            case DbType.UInt32:
            case DbType.UInt64:
            case DbType.VarNumeric: return ToSqlText(me);
            case DbType.AnsiString:
            case DbType.Date:
            case DbType.DateTime:
            case DbType.Guid:
            case DbType.String:
            case DbType.Time:
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength:
            case DbType.DateTime2:
            // For DbType.String or StringFixedLength the re-dispatched text also gains the N
            // prefix, so an int 7 sent as DbType.String becomes N'7'.
            case DbType.DateTimeOffset: return ToSqlText(me).ConvertToSqlON(DbT); //先转换为文本，重新调用时，将作为文本处理
            // Binary, Object, Xml and any other DbType land here, so a value type requested as
            // Binary yields the placeholder, not hex.
            default: return DBBase.NonSupportedOutType;
        }
    }

    /// <summary> 值的SQL文本: 日期为ISO 8601格式, 数值等按InvariantCulture, 与当前区域设置无关 </summary>
    internal static string ToSqlText(ValueType me) => me switch
    {
        DateTime d => d.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
        DateTimeOffset o => o.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", System.Globalization.CultureInfo.InvariantCulture),
        _ => Convert.ToString(me, System.Globalization.CultureInfo.InvariantCulture)!
    };
    #endregion

    #region string
    /// <summary> 转换为 SQL-ON 赋值串 </summary>
    /// <param name="me">文本</param>
    /// <param name="DbT">数据库类型</param>
    public static string ConvertToSqlON(this string me, DbType DbT)
    {
        // A null string gives the unquoted keyword NULL, not an empty literal.
        if (me == null || Convert.IsDBNull(me))
        { return "NULL"; }
        switch (DbT)
        {
            case DbType.AnsiString:
            case DbType.AnsiStringFixedLength:
            case DbType.Date:
            case DbType.DateTime:
            case DbType.DateTime2:
            case DbType.DateTimeOffset:
            case DbType.Guid:
            case DbType.String:
            case DbType.StringFixedLength:
            case DbType.Time:
                // Embedded apostrophes are doubled inside the quotes: it's with DbType.String
                // becomes N'it''s', while AnsiString gives 'it''s' with no N prefix.
                string result = "'" + me.Replace("'", "''") + "'";
                if (DbT == DbType.String || DbT == DbType.StringFixedLength)
                {
                    result = "N" + result;
                }
                return result;
            default: return DBBase.NonSupportedOutType;
        }
    }
    #endregion
    #region object
    /// <summary> 转换为 SQL-ON 赋值串 </summary>
    /// <param name="me">参数</param>
    public static string ConvertToSqlON(this object me)
    {
        // Null and DBNull return before the type lookup, because GetType cannot be called on null.
        if (me == null || Convert.IsDBNull(me))
        { return "NULL"; }
        // The DbType comes from the runtime type via DBBase; unmapped types such as enums go to
        // DbType.String, so an enum value is written as its quoted name with the N prefix.
        DbType DbT = me.GetType().ConvertToDbType();
        return me.ConvertToSqlON(DbT);
    }

    /// <summary> 转换为 SQL-ON 赋值串 </summary>
    /// <param name="me">参数</param>
    /// <param name="DbT">数据库类型</param>
    public static string ConvertToSqlON(this object me, DbType DbT)
    {
        switch (me)
        {
            case ValueType vt: return vt.ConvertToSqlON(DbT);
            case string str: return str.ConvertToSqlON(DbT);
            case byte[] ary: return ConvertToSqlON(DbT, ary);
            // Any reference type other than string or byte[], such as a List, yields the
            // input-type placeholder.
            default: return (me == null || me is DBNull) || Convert.IsDBNull(me) ? "NULL" : DBBase.NonSupportedInType;
        }
    }

    /// <summary> 根据数据库类型，转化为 SQL 数据值 </summary>
    /// <param name="DbT">数据库类型</param>
    /// <param name="ary">原始参数</param>
    public static string ConvertToSqlON(DbType DbT, params byte[] ary)
    {
        string result = DBBase.NonSupportedOutType;
        switch (DbT)
        {
            case DbType.Binary:
                result = string.Empty;
                foreach (byte by in ary)
                {
                    // Each byte becomes two lowercase hex digits, zero-padded, so {0x0A, 0xFF}
                    // renders as 0x0aff and an empty array renders as just 0x.
                    string hex = Convert.ToString(by, 16);
                    if (hex.Length < 2)
                    {
                        hex = "0" + hex;
                    }
                    result += hex;
                }
                result = "0x" + result;
                break;
            case DbType.Guid:
                // The first three groups are stored little-endian (as Guid.ToByteArray gives them),
                // so their bytes are written from the last to the first.
                result = "'";
                // Needs at least 16 bytes; the first group reads bytes 3, 2, 1, 0, so input bytes
                // 00 01 02 03 start the text with 03020100.
                for (int i = 3; i >= 0; i--)
                {
                    result += Convert.ToString(ary[i], 16).PadLeft(2, '0');
                }
                result += "-";
                for (int i = 5; i >= 4; i--)
                {
                    result += Convert.ToString(ary[i], 16).PadLeft(2, '0');
                }
                result += "-";
                for (int i = 7; i >= 6; i--)
                {
                    result += Convert.ToString(ary[i], 16).PadLeft(2, '0');
                }
                result += "-";
                for (int i = 8; i < 10; i++)
                {
                    result += Convert.ToString(ary[i], 16).PadLeft(2, '0');
                }
                result += "-";
                for (int i = 10; i < 16; i++)
                {
                    result += Convert.ToString(ary[i], 16).PadLeft(2, '0');
                }
                result += "'";
                break;
        }
        return result;
    }
    #endregion
    #region datarow
    /// <summary> 转换为 SQL-ON 赋值串 </summary>
    public static string ConvertToSqlON(this DataRow me)
    {
        // Produces one literal per column in column order, each through the object overload,
        // joined by commas; DBNull cells become NULL.
        List<string> items = new List<string>();
        for (int i = 0; i < me.Table.Columns.Count; i++)
        {
            items.Add(me[i].ConvertToSqlON());
        }
        return string.Join(",", items);
    }
    #endregion

    /// <summary> 猜测目的类型 </summary>
    public static DbType GuessDbType(this string me)
    {
        // Null or blank input becomes the empty string, so the StartsWith checks below never see
        // null.
        me = string.IsNullOrWhiteSpace(me) ? string.Empty : me.Trim();
        if (me.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        { return DbType.Binary; } //二进制
        // Quoted text is tested before the numeric tests, and the integer test runs before the
        // real-number test, so text passing both numeric tests is typed Int64.
        return me.StartsWith("N'", StringComparison.OrdinalIgnoreCase) || me.StartsWith('\'') ? DbType.String :
            //文本
            me.IsInt() ? DbType.Int64 : //数值-整型
            me.IsNum() ? DbType.Decimal : DbType.Object; //  数值-实数 : 其它
    }

    /// <summary> 尝试解析为实际值 </summary>
    public static bool TryParseSqlON(this string me, ref object rtn)
    {
        me = string.IsNullOrWhiteSpace(me) ? string.Empty : me.Trim();
        // Text that looks like DBNull and the keyword NULL in any letter case both parse to a null
        // result and report success.
        if (me.LikeDBNull() || string.Equals(me, "NULL", StringComparison.OrdinalIgnoreCase))
        {
            rtn = null;
            return true;
        }
        // Text guessed as Object, such as an unquoted word, makes the method return false and
        // leaves rtn unchanged.
        DbType DbT = me.GuessDbType();
        bool ret = true;
        switch (DbT)
        {
            case DbType.Binary:
                // Allocates one byte per two hex digits after 0x: 0x0A1B has length 6, giving 2
                // bytes, read at offsets 2 and 4 as 0x0A and 0x1B.
                byte[] ary = new byte[(me.Length - 2) / 2];
                for (int i = 2; i < me.Length - 1; i += 2)
                {
                    ary[(i - 2) / 2] = Convert.ToByte(me.Substring(i, 2), 16);
                }
                rtn = ary;
                break;
            case DbType.String:
                if (me.StartsWith("N", StringComparison.OrdinalIgnoreCase))
                { me = me[1..]; }
                // Fewer than two characters cannot hold both an opening and a closing quote, so
                // parsing fails.
                if (me.Length < 2) { ret = false; break; }
                // Example: N'it''s' loses the N, then its outer quotes, and the doubled apostrophe
                // collapses, giving it's.
                rtn = me.Trim()[1..^1].Replace("''", "'");
                break;
            // Convert.ToInt64 throws on overflow rather than returning false.
            case DbType.Int64: rtn = Convert.ToInt64(me); break;
            case DbType.Decimal: rtn = Convert.ToDecimal(me, System.Globalization.CultureInfo.InvariantCulture); break;
            default: ret = false; break;
        }
        return ret;
    }

    #region 数组-SQL模式
    /// <summary> 作为SQL格式导出 </summary>
    public static string ExportSql(this object[] me)
    {
        // The method group binds to the one-argument object overload, so each element's runtime
        // type picks its DbType, and null elements give NULL.
        List<string> vals = me.Select(ConvertToSqlON).ToList();
        return string.Join(",", vals);
    }
    #endregion
    #region SQL导出
    /// <summary> 作为SQL格式导出 </summary>
    public static string ExportSql(this DataRow me)
    {
        return me.ItemArray.ExportSql();
    }

    /// <summary> 作为SQL格式导出 </summary>
    /// <param name="me"></param>
    /// <param name="Insert">INSERT-TABLE 语句。格式如：INSERT INTO A([F1],[F2])VALUES</param>
    /// <param name="IsBatch">批量导出</param>
    public static string ExportSql(this DataTable me, string Insert = "$请指定“INSERT...VALUES”串$", bool IsBatch = true)
    {
        // In batch mode each row is wrapped in parentheses for a single multi-row VALUES list;
        // otherwise every row carries its own copy of the Insert prefix.
        List<string> vals = me.Rows.Cast<DataRow>().Select(dr => dr.ExportSql()).Select(strRow => IsBatch ? "(" + strRow + ")" : Insert + "(" + strRow + ")").ToList();
        // With two rows, batch output is Insert(r1),(r2); and non-batch output is
        // Insert(r1);Insert(r2);. An empty table yields Insert; in batch mode or a lone semicolon
        // otherwise.
        return IsBatch ? Insert + string.Join(",", vals) + ";" : string.Join(";", vals) + ";";
    }
    #endregion
    #region Add(CommandParameter)
    /// <summary>
    /// Assigns the parameter through the DbParameterCollectionHelper indexer keyed by
    /// ParameterName; the helper wraps Command.Parameters and is not kept. Each shorter
    /// AddParameter overload below ends here.
    /// </summary>
    public static void AddParameter(this DbCommand Command, DbParameter Parameter)
    {
        DbParameterCollectionHelper Params = new DbParameterCollectionHelper(Command.Parameters)
        { [Parameter.ParameterName] = Parameter };
    }

    public static void AddParameter(this DbCommand Command, string ParameterName, object Value)
    {
        // The parameter comes from the command's own provider, so its concrete type matches the
        // command; when no DbType is set, the provider infers it from Value.
        DbParameter param = Command.CreateParameter();
        param.ParameterName = ParameterName;
        param.Value = Value;
        Command.AddParameter(param);
    }

    public static void AddParameter(this DbCommand Command, string ParameterName, object Value, DbType DbType)
    {
        DbParameter param = Command.CreateParameter();
        param.ParameterName = ParameterName;
        param.DbType = DbType;
        param.Value = Value;
        Command.AddParameter(param);
    }

    public static void AddParameter(this DbCommand Command, string ParameterName, object Value, DbType DbType, int Size)
    {
        DbParameter param = Command.CreateParameter();
        param.ParameterName = ParameterName;
        param.DbType = DbType;
        param.Size = Size;
        param.Value = Value;
        Command.AddParameter(param);
    }
    #endregion
    #region Open/Close(HelperConn)
    /// <summary>
    /// Opens only a Closed connection; a null connection is ignored, and one in any other state,
    /// such as Open or Broken, is left as is.
    /// </summary>
    public static void Open_Ensure(this DbConnection Connection)
    {
        if (Connection != null && Connection.State == ConnectionState.Closed)
        {
            Connection.Open();
        }
    }

    public static void Close_Ensure(this DbConnection Connection)
    {
        if (Connection.State != ConnectionState.Closed)
        {
            Connection.Close();
        }
    }
    #endregion
    #region DbDataAdapter
    /// <summary>
    /// The adapter type is found by replacing Connection with DataAdapter in the connection's full
    /// type name within the same assembly, so SqlConnection gives SqlDataAdapter; then its (string,
    /// connection) constructor is called.
    /// </summary>
    public static DbDataAdapter CreateAdapter(this DbConnection Connection, string cmdSelect = "")
    {
        Type ct = Connection.GetType();
        Type da = ct.Assembly.GetType(ct.FullName.Replace("Connection", "DataAdapter"));
        return Activator.CreateInstance(da, cmdSelect, Connection) as DbDataAdapter;
    }

    /// <summary> 计数 </summary>
    public static long ExecuteCount(this DbConnection me, string TableName, string Filter)
    {
        // WHERE 1=1 lets an optional filter be appended with AND without a special case, and a
        // blank filter counts all rows.
        string CmdT = "SELECT Count(*) FROM " + TableName + " WHERE 1=1";
        if (!string.IsNullOrWhiteSpace(Filter))
            CmdT += " AND (" + Filter + ")";
        using DbCommand Command = me.CreateCommand();
        Command.CommandText = CmdT;
        Command.Connection = me;
        // Opens the connection if it is closed and leaves it open afterwards.
        Open_Ensure(me);
        return Cast.ChangeTypeT<long>(Command.ExecuteScalar());
    }
    #endregion
    #region DbCommand
    /// <summary>
    /// Uses the same naming rule as CreateAdapter: DataAdapter becomes Command, and the (string)
    /// constructor receives cmdText.
    /// </summary>
    public static DbCommand CreateCommand(this DbDataAdapter DbAdapter, string cmdText = "")
    {
        Type ct = DbAdapter.GetType();
        Type commandType = ct.Assembly.GetType(ct.FullName.Replace("DataAdapter", "Command"));
        return Activator.CreateInstance(commandType, cmdText) as DbCommand;
    }

    /// <summary> SqlParameter 约定： SourceColumn 仅在修改时有效，插入和查询时忽略；Size 仅在取CHAR类时由 Getter 使用；Precision 仅由 Scale 一起指定数字类精度 </summary>
    /// <param name="me"></param>
    /// <param name="SourceColumnNullMapping">在 SqlDataAdapter.Update 操作时，后台到数据集同行该字段必为 NULL 才修改。单次无效</param>
    /// <param name="ParameterName">参数名</param>
    /// <param name="SourceColumn">在更新操作时，由前台数据集中的该字段来源</param>
    /// <param name="SourceVersion">在更新操作时，数据集中容器值的根源</param>
    /// <param name="DbType">数据库类型</param>
    /// <param name="Direction">参数传输方式</param>
    /// <param name="Size">执行查询时，与该参数配合的长度，如果为 0 则忽略该配置项</param>
    /// <param name="Precision">SqlDbType=Decimal, 精度</param>
    /// <param name="Scale">SqlDbType=Decimal, 标度</param>
    public static void AddParameter(this DbCommand me, bool SourceColumnNullMapping, string ParameterName, string SourceColumn, DataRowVersion SourceVersion
        , DbType DbType, ParameterDirection Direction = ParameterDirection.Input, int Size = 0, byte Precision = 0, byte Scale = 0)
    {
        DbParameter Parameter = me.CreateParameter();
        Parameter.ParameterName = ParameterName;
        Parameter.SourceColumn = SourceColumn;
        Parameter.SourceColumnNullMapping = SourceColumnNullMapping;
        Parameter.SourceVersion = SourceVersion;
        Parameter.DbType = DbType;
        // Only a SqlParameter gets the @ prefix and a SqlDbType from Ext_MsSql, assigned after
        // DbType.
        if (Parameter is System.Data.SqlClient.SqlParameter sqlParameter)
        {
            if (!sqlParameter.ParameterName.StartsWith('@'))
            {
                sqlParameter.ParameterName = "@" + sqlParameter.ParameterName;
            }
            sqlParameter.SqlDbType = Ext_MsSql.ConvertToSqlDbType(DbType);
        }
        Parameter.Direction = Direction;
        // Zero for Size, Precision or Scale leaves that property at the provider default.
        if (Size != 0)
            Parameter.Size = Size;
        if (Precision != 0)
            Parameter.Precision = Precision;
        if (Scale != 0)
            Parameter.Scale = Scale;
        // The lookup uses the final name, @-prefixed for SqlParameter, so adding the same name
        // again replaces the earlier parameter instead of duplicating it.
        if (me.Parameters.Contains(Parameter.ParameterName))
        { me.Parameters.RemoveAt(Parameter.ParameterName); }
        me.Parameters.Add(Parameter);
    }
    #endregion
}
