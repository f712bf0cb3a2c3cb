/*
 * Translates between Oracle provider types (OracleDbType), ADO.NET DbType values and CLR types
 * through four lookup tables. Each table is built on the first read of its protected static
 * property and then kept in a static field, so later lookups reuse the same dictionary. The four
 * public lookup methods fall back to a default instead of throwing: NVarchar2 on the Oracle side,
 * DbType.String for DbType and typeof(string) for CLR types. The tables are not inverses of each
 * other, so a type mapped out and back again may change.
 */
using System.Data;
using System;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace Gardavia.Extension;
public class DB_Oracle
{
    #region 类型转换
    /// <summary>
    /// Oracle和.Net的Type之间的对应表
    /// </summary>
    static Dictionary<OracleDbType, DbType> _htOracleToDb;
    /// <summary>
    /// Maps each Oracle type to the DbType used to describe it. Several Oracle types share one
    /// DbType: Varchar2, Clob and Long all give AnsiString. Oracle Byte gives Boolean rather than
    /// Byte.
    /// </summary>
    protected static Dictionary<OracleDbType, DbType> htOracleToDb
    {
        get
        {
            // After the first read, the cached dictionary is returned without being rebuilt.
            if (_htOracleToDb != null) return _htOracleToDb;
            else
            {
                _htOracleToDb = new()
                {
                    //ANSI字符串
                    { OracleDbType.Char, DbType.AnsiStringFixedLength } ,
                    { OracleDbType.Varchar2, DbType.AnsiString } ,
                    { OracleDbType.Clob, DbType.AnsiString } ,
                    //字符串
                    { OracleDbType.NChar, DbType.StringFixedLength } ,
                    { OracleDbType.NVarchar2, DbType.String } ,
                    { OracleDbType.NClob, DbType.String } ,
                    { OracleDbType.Long, DbType.AnsiString } ,
                    //布尔值和数值类型
                    { OracleDbType.Byte, DbType.Boolean } ,
                    { OracleDbType.Int16, DbType.Int16 } ,
                    { OracleDbType.Int32, DbType.Int32 } ,
                    { OracleDbType.Int64, DbType.Int64 } ,
                    { OracleDbType.IntervalYM, DbType.Int64 } ,
                    //二进制字符串类型和对象类型
                    { OracleDbType.BFile, DbType.Binary } ,
                    { OracleDbType.Blob, DbType.Binary } ,
                    { OracleDbType.LongRaw, DbType.Binary } ,
                    { OracleDbType.Raw, DbType.Binary } ,
                    //时间类型
                    { OracleDbType.Date, DbType.DateTime } ,
                    { OracleDbType.TimeStamp, DbType.DateTime2 } ,
                    { OracleDbType.TimeStampLTZ, DbType.DateTimeOffset } ,
                    { OracleDbType.TimeStampTZ, DbType.DateTimeOffset } ,
                    //数字类型
                    { OracleDbType.Decimal, DbType.Decimal } ,
                    { OracleDbType.Double, DbType.Double } ,
                    { OracleDbType.BinaryDouble, DbType.Double } ,
                    { OracleDbType.Single, DbType.Double } ,
                    { OracleDbType.BinaryFloat, DbType.Single },
                    //引用对象类型
                    { OracleDbType.IntervalDS, DbType.Object },
                    { OracleDbType.XmlType, DbType.Xml },
                    { OracleDbType.RefCursor, DbType.Object }
                };
                return _htOracleToDb;
            }
        }
    }
    /// <summary>
    /// Oracle和.Net的Type之间的对应表, 根据Oracle类型返回对应的.Net类型
    /// </summary>
    /// <param name="sdt"></param>
    /// <returns></returns>
    public static DbType GetDbType(OracleDbType sdt)
    {
        // Any OracleDbType not listed in the table falls back to DbType.String, which
        // GetOracleDbType(DbType) then turns into NVarchar2.
        var dbt = DbType.String;
        if (htOracleToDb.TryGetValue(sdt, out DbType value))
        {
            dbt = value;
        }
        return dbt;
    }

    /// <summary>
    /// 根据.Net类型返回对应的Oracle数据类型
    /// </summary>
    static Dictionary<DbType, OracleDbType> _htDbToOracle;
    /// <summary>
    /// Runs in the reverse direction of htOracleToDb but is not its inverse. Unsigned integers map
    /// to the signed Oracle type of the same width, Guid and Object both become Raw, and Time, Date
    /// and DateTime all collapse to Date.
    /// </summary>
    protected static Dictionary<DbType, OracleDbType> htDbToOracle
    {
        get
        {
            if (_htDbToOracle != null) return _htDbToOracle;
            else
            {
                _htDbToOracle = new()
                {
                    { DbType.AnsiStringFixedLength, OracleDbType.Char },
                    { DbType.AnsiString, OracleDbType.Varchar2 },
                    { DbType.StringFixedLength, OracleDbType.NChar },
                    { DbType.String, OracleDbType.NVarchar2 },
                    { DbType.Boolean, OracleDbType.Byte },
                    { DbType.Byte, OracleDbType.Byte },
                    { DbType.SByte, OracleDbType.Byte },
                    { DbType.Int16, OracleDbType.Int16 },
                    { DbType.Int32, OracleDbType.Int32 },
                    { DbType.Int64, OracleDbType.Int64 },
                    { DbType.UInt16, OracleDbType.Int16 },
                    { DbType.UInt32, OracleDbType.Int32 },
                    { DbType.UInt64, OracleDbType.Int64 },
                    { DbType.Binary, OracleDbType.Blob },
                    { DbType.Time, OracleDbType.Date },
                    { DbType.Date, OracleDbType.Date },
                    { DbType.DateTime, OracleDbType.Date },
                    { DbType.DateTime2, OracleDbType.TimeStamp },
                    { DbType.DateTimeOffset, OracleDbType.TimeStampTZ },
                    { DbType.Decimal, OracleDbType.Decimal },
                    { DbType.VarNumeric, OracleDbType.Decimal },
                    { DbType.Currency, OracleDbType.Decimal },
                    { DbType.Double, OracleDbType.Double },
                    { DbType.Single, OracleDbType.Double },
                    { DbType.Guid, OracleDbType.Raw },
                    { DbType.Xml, OracleDbType.XmlType },
                    { DbType.Object, OracleDbType.Raw },
                };
                return _htDbToOracle;
            }
        }
    }
    /// <summary>
    /// Round-trip example: Clob gives AnsiString through GetDbType, and AnsiString comes back here
    /// as Varchar2, not Clob. DbType values not in the table give NVarchar2.
    /// </summary>
    public static OracleDbType GetOracleDbType(DbType dbt)
    {
        var oracleType = OracleDbType.NVarchar2;
        if (htDbToOracle.TryGetValue(dbt, out OracleDbType value))
        {
            oracleType = value;
        }
        return oracleType;
    }

    /// <summary>
    /// Oracle 和 .Net的Type之间的 对应表
    /// </summary>
    static Dictionary<OracleDbType, Type> _htOracleToCS;
    /// <summary>
    /// Maps Oracle types to the CLR type a value is expected to take. Byte maps to bool, matching
    /// its Boolean entry in htOracleToDb, and IntervalDS maps to TimeSpan.
    /// </summary>
    protected static Dictionary<OracleDbType, Type> htOracleToCS
    {
        get
        {
            if (_htOracleToCS != null) return _htOracleToCS;
            else
            {
                // The table is filled with Add, so a repeated key would throw ArgumentException on
                // the first read of the property.
                Dictionary<OracleDbType, Type> ht = [];
                ht.Add(OracleDbType.Char, typeof(string));
                ht.Add(OracleDbType.Varchar2, typeof(string));
                ht.Add(OracleDbType.Clob, typeof(string));
                ht.Add(OracleDbType.NChar, typeof(string));
                ht.Add(OracleDbType.NVarchar2, typeof(string));
                ht.Add(OracleDbType.NClob, typeof(string));
                ht.Add(OracleDbType.Long, typeof(string));

                ht.Add(OracleDbType.Byte, typeof(bool));
                ht.Add(OracleDbType.Int16, typeof(Int16));
                ht.Add(OracleDbType.Int32, typeof(Int32));
                ht.Add(OracleDbType.Int64, typeof(Int64));
                ht.Add(OracleDbType.IntervalYM, typeof(Int64));

                ht.Add(OracleDbType.BFile, typeof(byte[]));
                ht.Add(OracleDbType.Blob, typeof(byte[]));
                ht.Add(OracleDbType.LongRaw, typeof(byte[]));
                ht.Add(OracleDbType.Raw, typeof(byte[]));

                ht.Add(OracleDbType.Date, typeof(DateTime));
                ht.Add(OracleDbType.TimeStamp, typeof(DateTime));
                ht.Add(OracleDbType.TimeStampLTZ, typeof(DateTimeOffset));
                ht.Add(OracleDbType.TimeStampTZ, typeof(DateTimeOffset));

                ht.Add(OracleDbType.Decimal, typeof(decimal));
                ht.Add(OracleDbType.Double, typeof(double));
                ht.Add(OracleDbType.BinaryDouble, typeof(double));
                ht.Add(OracleDbType.Single, typeof(double));
                ht.Add(OracleDbType.BinaryFloat, typeof(float));

                ht.Add(OracleDbType.IntervalDS, typeof(TimeSpan));

                ht.Add(OracleDbType.XmlType, typeof(System.Xml.XmlElement));
                ht.Add(OracleDbType.RefCursor, typeof(object));

                // The static field is assigned only after every entry has been added, so a partly
                // filled table is never stored.
                _htOracleToCS = ht;
                return _htOracleToCS;
            }
        }
    }
    /// <summary>
    /// 根据Oracle DataType,返回.Net类型
    /// </summary>
    /// <param name="odt">Oracle DataType</param>
    /// <returns></returns>
    public static Type GetCSType(OracleDbType odt)
    {
        // Oracle types not in the table give typeof(string).
        var cs = typeof(string);
        if (htOracleToCS.TryGetValue(odt, out Type value))
        {
            cs = value;
        }
        return cs;
    }

    /// <summary>
    /// .Net 的Type和Oracle之间的 对应表
    /// </summary>
    static Dictionary<string, OracleDbType> _htCSToOracle;
    /// <summary>
    /// Keyed by Type.Name rather than by Type, so lookup uses the simple name only. Any type whose
    /// Name matches a key gets that entry, whatever its namespace.
    /// </summary>
    protected static Dictionary<string, OracleDbType> htCSToOracle
    {
        get
        {
            if (_htCSToOracle != null) return _htCSToOracle;
            else
            {
                Dictionary<string, OracleDbType> ht = [];
                ht.Add("String", OracleDbType.NVarchar2);
                ht.Add("Boolean", OracleDbType.Byte);
                ht.Add("Byte", OracleDbType.Byte);
                ht.Add("Int16", OracleDbType.Int16);
                ht.Add("Int32", OracleDbType.Int32);
                ht.Add("Int64", OracleDbType.Int64);
                ht.Add("DateTime", OracleDbType.Date);
                ht.Add("DateTimeOffset", OracleDbType.TimeStampTZ);
                ht.Add("Decimal", OracleDbType.Decimal);
                ht.Add("Double", OracleDbType.Double);
                ht.Add("Single", OracleDbType.Double);
                // typeof(byte[]).Name is "Byte[]", so byte arrays match this key and map to Blob.
                ht.Add(typeof(byte[]).Name, OracleDbType.Blob);
                ht.Add("Guid", OracleDbType.Raw);
                ht.Add("XmlElement", OracleDbType.XmlType);
                ht.Add("TimeSpan", OracleDbType.IntervalDS);
                _htCSToOracle = ht;
                return _htCSToOracle;
            }
        }
    }
    /// <summary>
    /// Looks up the type by name, then walks up its base types until a match is found. Value types
    /// stop after one lookup because their bases are never in the table. A Nullable&lt;T&gt; is
    /// looked up as its T. No match, or a null t, gives NVarchar2.
    /// </summary>
    public static OracleDbType GetOracleDbType(Type t)
    {
        var oracleType = OracleDbType.NVarchar2;
        var frType = t is null ? t : Nullable.GetUnderlyingType(t) ?? t;
        // For a reference type with no entry of its own, such as a user class, the loop tries its
        // name, then each base type up to Object. Object's name is not a key, so the walk ends at
        // null and the result is NVarchar2.
        while (frType != null)
        {
            if (htCSToOracle.TryGetValue(frType.Name, out OracleDbType value))
            {
                oracleType = value;
                break;
            }
            // An enum is looked up by its own name only; unless that name is a key, it gets
            // NVarchar2.
            if (frType.IsValueType)
            {
                break;
            }
            else
            {
                frType = frType.BaseType;
            }
        }
        return oracleType;
    }
    #endregion
}
