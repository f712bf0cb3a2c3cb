#region
using System.Data;
#endregion

namespace Gardavia.Extension;

/// <summary> DB类处理基础 </summary>
public class DBBase
{
    public static string NonSupportedInType { get; set; } = "'<不支持的来源类型>'";

    public static string NonSupportedOutType { get; set; } = "'<不支持的输出类型>'";

    #region int/double
    private static Dictionary<DbType, Type> _htDbToCS;
    /// <summary> 数据类型对应的CS类型(常用) </summary>
    protected static Dictionary<DbType, Type> htDbToCS
    {
        get
        {
            if (_htDbToCS != null)
                return _htDbToCS;
            Dictionary<DbType, Type> LHelper = new Dictionary<DbType, Type>();
            LHelper.Add(DbType.AnsiString, typeof(string));
            LHelper.Add(DbType.AnsiStringFixedLength, typeof(string));
            LHelper.Add(DbType.String, typeof(string));
            LHelper.Add(DbType.StringFixedLength, typeof(string));
            LHelper.Add(DbType.Xml, typeof(string));

            LHelper.Add(DbType.Binary, typeof(byte[]));

            LHelper.Add(DbType.Boolean, typeof(bool));
            LHelper.Add(DbType.Byte, typeof(byte));
            LHelper.Add(DbType.SByte, typeof(sbyte));
            LHelper.Add(DbType.Currency, typeof(decimal));
            LHelper.Add(DbType.Decimal, typeof(decimal));
            LHelper.Add(DbType.Double, typeof(double));
            LHelper.Add(DbType.Single, typeof(float));
            LHelper.Add(DbType.VarNumeric, typeof(decimal));

            LHelper.Add(DbType.Date, typeof(DateTime));
            LHelper.Add(DbType.DateTime, typeof(DateTime));
            LHelper.Add(DbType.DateTime2, typeof(DateTime));
            LHelper.Add(DbType.Time, typeof(TimeSpan));
            LHelper.Add(DbType.DateTimeOffset, typeof(DateTimeOffset));

            LHelper.Add(DbType.Guid, typeof(Guid));
            LHelper.Add(DbType.Int16, typeof(Int16));
            LHelper.Add(DbType.Int32, typeof(int));
            LHelper.Add(DbType.Int64, typeof(Int64));
            LHelper.Add(DbType.UInt16, typeof(UInt16));
            LHelper.Add(DbType.UInt32, typeof(UInt32));
            LHelper.Add(DbType.UInt64, typeof(UInt64));
            LHelper.Add(DbType.Object, typeof(object));

            _htDbToCS = LHelper;
            return _htDbToCS;
        }
    }
    /// <summary> 获取对应于数据库类型的CS类型 </summary>
    public static Type GetCSType(DbType sdt)
    {
        Type result = typeof(string);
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
            if (_htCSToDb != null)
                return _htCSToDb;
            Dictionary<Type, DbType> LHelper = new Dictionary<Type, DbType>();
            LHelper.Add(typeof(string), DbType.String);

            LHelper.Add(typeof(byte[]), DbType.Binary);

            LHelper.Add(typeof(bool), DbType.Boolean);
            LHelper.Add(typeof(byte), DbType.Byte);
            LHelper.Add(typeof(sbyte), DbType.SByte);
            LHelper.Add(typeof(decimal), DbType.Decimal);
            LHelper.Add(typeof(double), DbType.Double);
            LHelper.Add(typeof(float), DbType.Single);

            LHelper.Add(typeof(DateTime), DbType.DateTime);
            LHelper.Add(typeof(TimeSpan), DbType.Time);
            LHelper.Add(typeof(DateTimeOffset), DbType.DateTimeOffset);

            LHelper.Add(typeof(Guid), DbType.Guid);
            LHelper.Add(typeof(Int16), DbType.Int16);
            LHelper.Add(typeof(int), DbType.Int32);
            LHelper.Add(typeof(Int64), DbType.Int64);
            LHelper.Add(typeof(UInt16), DbType.UInt16);
            LHelper.Add(typeof(UInt32), DbType.UInt32);
            LHelper.Add(typeof(UInt64), DbType.UInt64);
            LHelper.Add(typeof(object), DbType.Object);

            _htCSToDb = LHelper;
            return _htCSToDb;
        }
    }
    /// <summary> 获取对应于CS类型的数据库类型(常用) </summary>
    public static DbType GetDbType(Type t)
    {
        DbType result = DbType.String;
        if (htCSToDb.TryGetValue(t, out var sdt))
        {
            result = sdt;
        }
        return result;
    }
    #endregion
}
