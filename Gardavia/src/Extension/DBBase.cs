/*
 * Maps between System.Data DbType values and CLR types through two lookup tables, each built on
 * first access and then cached in a static field. The maps are not inverses, because several
 * DbTypes share one CLR type, so a round trip narrows them: GetCSType(DbType.AnsiString) gives
 * string, and GetDbType(typeof(string)) gives DbType.String. A lookup that misses falls back to
 * string or DbType.String instead of throwing. Ext_DB exposes both lookups as extension methods
 * and returns the two placeholder texts below when a value cannot be rendered.
 */
#region
using System.Data;
#endregion

namespace Gardavia.Extension;

/// <summary> DB类处理基础 </summary>
public class DBBase
{
    /// <summary>
    /// Placeholder text returned in place of a SQL value when the input object's type has no
    /// conversion; because it is settable, changing it changes what every later conversion emits.
    /// </summary>
    public static string NonSupportedInType { get; set; } = "'<不支持的来源类型>'";

    /// <summary>
    /// Placeholder text returned when the requested DbType has no output form for the given value,
    /// such as a string asked for as DbType.Int32.
    /// </summary>
    public static string NonSupportedOutType { get; set; } = "'<不支持的输出类型>'";

    #region int/double
    private static Dictionary<DbType, Type> _htDbToCS;
    /// <summary> 数据类型对应的CS类型(常用) </summary>
    protected static Dictionary<DbType, Type> htDbToCS
    {
        get
        {
            // The table is built only once, and later reads return the cached instance; because
            // every entry goes in through Add, a duplicate key would throw on first access.
            if (_htDbToCS != null)
                return _htDbToCS;
            Dictionary<DbType, Type> table = new Dictionary<DbType, Type>();
            table.Add(DbType.AnsiString, typeof(string));
            table.Add(DbType.AnsiStringFixedLength, typeof(string));
            table.Add(DbType.String, typeof(string));
            table.Add(DbType.StringFixedLength, typeof(string));
            table.Add(DbType.Xml, typeof(string));

            table.Add(DbType.Binary, typeof(byte[]));

            table.Add(DbType.Boolean, typeof(bool));
            table.Add(DbType.Byte, typeof(byte));
            table.Add(DbType.SByte, typeof(sbyte));
            table.Add(DbType.Currency, typeof(decimal));
            table.Add(DbType.Decimal, typeof(decimal));
            table.Add(DbType.Double, typeof(double));
            table.Add(DbType.Single, typeof(float));
            table.Add(DbType.VarNumeric, typeof(decimal));

            table.Add(DbType.Date, typeof(DateTime));
            table.Add(DbType.DateTime, typeof(DateTime));
            table.Add(DbType.DateTime2, typeof(DateTime));
            table.Add(DbType.Time, typeof(TimeSpan));
            table.Add(DbType.DateTimeOffset, typeof(DateTimeOffset));

            table.Add(DbType.Guid, typeof(Guid));
            table.Add(DbType.Int16, typeof(Int16));
            table.Add(DbType.Int32, typeof(int));
            table.Add(DbType.Int64, typeof(Int64));
            table.Add(DbType.UInt16, typeof(UInt16));
            table.Add(DbType.UInt32, typeof(UInt32));
            table.Add(DbType.UInt64, typeof(UInt64));
            table.Add(DbType.Object, typeof(object));

            _htDbToCS = table;
            return _htDbToCS;
        }
    }
    /// <summary> 获取对应于数据库类型的CS类型 </summary>
    public static Type GetCSType(DbType sdt)
    {
        Type result = typeof(string);
        // Keys are exact DbType values; any value missing from the table yields string.
        if (htDbToCS.TryGetValue(sdt, out var t))
        {
            result = t;
        }
        return result;
    }

    private static Dictionary<Type, DbType> _htCSToDb;
    /// <summary> CS类型对应的数据库类型(常用) </summary>
    protected static Dictionary<Type, DbType> htCSToDb
    {
        get
        {
            // Cached the same way as the DbType table above and built on first read.
            if (_htCSToDb != null)
                return _htCSToDb;
            Dictionary<Type, DbType> table = new Dictionary<Type, DbType>();
            table.Add(typeof(string), DbType.String);

            table.Add(typeof(byte[]), DbType.Binary);

            table.Add(typeof(bool), DbType.Boolean);
            table.Add(typeof(byte), DbType.Byte);
            table.Add(typeof(sbyte), DbType.SByte);
            table.Add(typeof(decimal), DbType.Decimal);
            table.Add(typeof(double), DbType.Double);
            table.Add(typeof(float), DbType.Single);

            table.Add(typeof(DateTime), DbType.DateTime);
            table.Add(typeof(TimeSpan), DbType.Time);
            table.Add(typeof(DateTimeOffset), DbType.DateTimeOffset);

            table.Add(typeof(Guid), DbType.Guid);
            table.Add(typeof(Int16), DbType.Int16);
            table.Add(typeof(int), DbType.Int32);
            table.Add(typeof(Int64), DbType.Int64);
            table.Add(typeof(UInt16), DbType.UInt16);
            table.Add(typeof(UInt32), DbType.UInt32);
            table.Add(typeof(UInt64), DbType.UInt64);
            table.Add(typeof(object), DbType.Object);

            _htCSToDb = table;
            return _htCSToDb;
        }
    }
    /// <summary> 获取对应于CS类型的数据库类型(常用) </summary>
    public static DbType GetDbType(Type t)
    {
        DbType result = DbType.String;
        // Lookup is by exact Type, so nullable, enum and derived types are not keys: typeof(int?)
        // and any enum type both fall back to DbType.String.
        if (htCSToDb.TryGetValue(t, out var sdt))
        {
            result = sdt;
        }
        return result;
    }
    #endregion
}
