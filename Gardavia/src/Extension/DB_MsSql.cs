/*
 * Translates between four type systems: SQL Server's SqlDbType, ADO.NET's DbType, CLR types and
 * the MsSqlType enum. It uses six lookup tables, each built by a private property on its first
 * access and then cached in a static field. Every public getter looks its input up with
 * TryGetValue and returns a fixed default when no entry matches, so an unknown input yields
 * string-like types rather than an exception. The two getters that take a CLR Type first unwrap
 * Nullable<T>, then match by simple Name while walking up the base-type chain. The tables do not
 * depend on one another, so the getters can be called in any order.
 */
using Gardavia.DB;
using Gardavia.Extension;
using Microsoft.SqlServer.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using Gardavia.DB.MsSql;

namespace Gardavia.Extension
{
    /// <summary>
    /// Class DB_MsSql. 
    /// </summary>
    public static class DB_MsSql
    {
        #region 表

        /// <summary>
        /// Cached SqlDbType-to-DbType table; stays null until htSqlToDb is first read.
        /// </summary>
        private static Dictionary<SqlDbType, DbType> _htSqlToDb;
        /// <summary>
        /// Several SQL types share one DbType here (VarChar and Text both give AnsiString), so this
        /// table cannot be inverted; the reverse direction uses the separate htDbToSql table.
        /// </summary>
        private static Dictionary<SqlDbType, DbType> htSqlToDb
        {
            get
            {
                // Later reads return the cached instance instead of rebuilding the dictionary.
                if (_htSqlToDb != null)
                    return _htSqlToDb;
                // A collection initializer calls Add for each pair, so a repeated key would throw
                // ArgumentException on the first read of this property.
                _htSqlToDb = new Dictionary<SqlDbType, DbType>
                {
                    {SqlDbType.Char,DbType.AnsiStringFixedLength},
                    {SqlDbType.VarChar,DbType.AnsiString},
                    {SqlDbType.Text,DbType.AnsiString},
                    {SqlDbType.NChar,DbType.StringFixedLength},
                    {SqlDbType.NVarChar,DbType.String},
                    {SqlDbType.NText,DbType.String},
                    {SqlDbType.Bit,DbType.Boolean},
                    {SqlDbType.TinyInt,DbType.Byte},
                    {SqlDbType.SmallInt,DbType.Int16},
                    {SqlDbType.Int,DbType.Int32},
                    {SqlDbType.BigInt,DbType.Int64},
                    {SqlDbType.Timestamp,DbType.Int64},
                    {SqlDbType.Binary,DbType.Binary},
                    {SqlDbType.VarBinary,DbType.Binary},
                    {SqlDbType.Image, DbType.Binary},
                    {SqlDbType.Time, DbType.Time},
                    {SqlDbType.Date,DbType.Date},
                    {SqlDbType.SmallDateTime,DbType.DateTime},
                    {SqlDbType.DateTime,DbType.DateTime},
                    {SqlDbType.DateTime2,DbType.DateTime2},
                    {SqlDbType.DateTimeOffset,DbType.DateTimeOffset},
                    {SqlDbType.Decimal,DbType.Decimal},
                    {SqlDbType.SmallMoney,DbType.Currency},
                    {SqlDbType.Money,DbType.Currency},
                    {SqlDbType.Float,DbType.Double},
                    {SqlDbType.Real,DbType.Single},
                    {SqlDbType.UniqueIdentifier,DbType.Guid},
                    {SqlDbType.Xml,DbType.Xml},
                    {SqlDbType.Structured,DbType.Object},
                    {SqlDbType.Udt,DbType.Object},
                    {SqlDbType.Variant,DbType.Object},
                };
                return _htSqlToDb;
            }
        }
        /// <summary>
        /// 将枚举 SqlDbType 转换为 DbType.
        /// </summary>
        /// <param name="sdt">The SDT.</param>
        /// <returns>DbType.</returns>
        public static DbType GetDbType(SqlDbType sdt)
        {
            // Fallback for a SqlDbType that has no entry, for example an integer cast to SqlDbType
            // outside the listed members. A listed value maps directly: Timestamp gives Int64 and
            // Money gives Currency.
            DbType result = DbType.String;
            DbType dbType;
            if (htSqlToDb.TryGetValue(sdt, out dbType))
            {
                result = dbType;
            }
            return result;
        }

        /// <summary>
        /// Cached DbType-to-SqlDbType table, built on the first read of htDbToSql.
        /// </summary>
        private static Dictionary<DbType, SqlDbType> _htDbToSql;
        private static Dictionary<DbType, SqlDbType> htDbToSql
        {
            get
            {
                if (_htDbToSql != null)
                    return _htDbToSql;
                // Round trips through the two tables are lossy. Text gives AnsiString, which comes
                // back as VarChar. Variant gives Object, which comes back as Structured. Unsigned
                // DbTypes map to the signed SQL type of the same width, so UInt32 gives Int.
                _htDbToSql = new Dictionary<DbType, SqlDbType>
                {
                    {DbType.AnsiStringFixedLength,SqlDbType.Char},
                    {DbType.AnsiString,SqlDbType.VarChar},
                    {DbType.StringFixedLength,SqlDbType.NChar},
                    {DbType.String,SqlDbType.NVarChar},
                    {DbType.Boolean,SqlDbType.Bit},
                    {DbType.Byte,SqlDbType.TinyInt},
                    {DbType.SByte,SqlDbType.TinyInt},
                    {DbType.Int16,SqlDbType.SmallInt},
                    {DbType.Int32,SqlDbType.Int},
                    {DbType.Int64,SqlDbType.BigInt},
                    {DbType.UInt16,SqlDbType.SmallInt},
                    {DbType.UInt32,SqlDbType.Int},
                    {DbType.UInt64,SqlDbType.BigInt},
                    {DbType.Binary,SqlDbType.VarBinary},
                    {DbType.Time, SqlDbType.Time},
                    {DbType.Date,SqlDbType.Date},
                    {DbType.DateTime,SqlDbType.DateTime},
                    {DbType.DateTime2,SqlDbType.DateTime2},
                    {DbType.DateTimeOffset,SqlDbType.DateTimeOffset},
                    {DbType.Decimal,SqlDbType.Decimal},
                    {DbType.VarNumeric,SqlDbType.Decimal},
                    {DbType.Currency,SqlDbType.Money},
                    {DbType.Double,SqlDbType.Float},
                    {DbType.Single,SqlDbType.Real},
                    {DbType.Guid,SqlDbType.UniqueIdentifier},
                    {DbType.Xml,SqlDbType.Xml},
                    {DbType.Object,SqlDbType.Structured},
                };
                return _htDbToSql;
            }
        }
        /// <summary>
        /// 将枚举 DbType 转换为 SqlDbType.
        /// </summary>
        /// <param name="dbt">The DBT.</param>
        /// <returns>SqlDbType.</returns>
        public static SqlDbType GetSqlDbType(DbType dbt)
        {
            // NVarChar is returned when the DbType is not a key in htDbToSql.
            SqlDbType result = SqlDbType.NVarChar;
            SqlDbType sqlDbType;
            if (htDbToSql.TryGetValue(dbt, out sqlDbType))
            {
                result = sqlDbType;
            }
            return result;
        }

        private static System.Collections.Generic.Dictionary<System.Data.SqlDbType, System.Type> _htSqlToCS;
        private static System.Collections.Generic.Dictionary<System.Data.SqlDbType, System.Type> htSqlToCS
        {
            get
            {
                if (_htSqlToCS != null)
                    return _htSqlToCS;
                // The table is filled in a local variable and only stored in _htSqlToCS after
                // every Add has succeeded, so a throwing Add leaves the cache null.
                var result = new System.Collections.Generic.Dictionary<System.Data.SqlDbType, System.Type>();
                result.Add(SqlDbType.Char, typeof(string));
                result.Add(SqlDbType.VarChar, typeof(string));
                result.Add(SqlDbType.Text, typeof(string));
                result.Add(SqlDbType.NChar, typeof(string));
                result.Add(SqlDbType.NVarChar, typeof(string));
                result.Add(SqlDbType.NText, typeof(string));
                // Xml is read as string here, whereas htMsSqlToCS maps the xml type to XmlElement.
                result.Add(SqlDbType.Xml, typeof(string));
                result.Add(SqlDbType.Bit, typeof(bool));
                result.Add(SqlDbType.TinyInt, typeof(byte));
                result.Add(SqlDbType.SmallInt, typeof(short));
                result.Add(SqlDbType.Int, typeof(int));
                result.Add(SqlDbType.BigInt, typeof(long));
                // Timestamp gives long here, while htMsSqlToCS maps the timestamp type to byte[].
                result.Add(SqlDbType.Timestamp, typeof(long));
                result.Add(SqlDbType.Date, typeof(System.DateTime));
                result.Add(SqlDbType.SmallDateTime, typeof(System.DateTime));
                result.Add(SqlDbType.DateTime, typeof(System.DateTime));
                result.Add(SqlDbType.DateTime2, typeof(System.DateTime));
                result.Add(SqlDbType.Time, typeof(System.TimeSpan));
                result.Add(SqlDbType.DateTimeOffset, typeof(System.DateTimeOffset));
                result.Add(SqlDbType.Decimal, typeof(decimal));
                result.Add(SqlDbType.SmallMoney, typeof(decimal));
                result.Add(SqlDbType.Money, typeof(decimal));
                result.Add(SqlDbType.Float, typeof(double));
                result.Add(SqlDbType.Real, typeof(float));
                result.Add(SqlDbType.Binary, typeof(byte[]));
                result.Add(SqlDbType.VarBinary, typeof(byte[]));
                result.Add(SqlDbType.Image, typeof(byte[]));
                result.Add(SqlDbType.UniqueIdentifier, typeof(System.Guid));
                result.Add(SqlDbType.Udt, typeof(object));
                // Structured, used for table-valued parameters, is paired with DataTable;
                // htCSToSql maps DataTable back to Structured.
                result.Add(SqlDbType.Structured, typeof(System.Data.DataTable));
                result.Add(SqlDbType.Variant, typeof(object));
                _htSqlToCS = result;
                return _htSqlToCS;
            }
        }
        /// <summary>
        /// 获取对应C#类型.
        /// </summary>
        /// <param name="sdt">The SDT.</param>
        /// <returns>Type.</returns>
        public static System.Type GetCSType(System.Data.SqlDbType sdt)
        {
            // typeof(string) is the result for any SqlDbType missing from htSqlToCS.
            System.Type result = typeof(string);
            System.Type tp;
            if (htSqlToCS.TryGetValue(sdt, out tp))
            {
                result = tp;
            }
            return result;
        }
        private static System.Collections.Generic.Dictionary<string, System.Data.SqlDbType> _htCSToSql;
        private static System.Collections.Generic.Dictionary<string, System.Data.SqlDbType> htCSToSql
        {
            get
            {
                if (_htCSToSql != null)
                    return _htCSToSql;
                // Keys are simple Type.Name strings such as "String" or "Int32", without
                // namespace. Any CLR type whose Name equals one of these keys therefore matches
                // it.
                var result = new System.Collections.Generic.Dictionary<string, System.Data.SqlDbType>();
                result.Add(typeof(string).Name, System.Data.SqlDbType.NVarChar);
                result.Add(typeof(bool).Name, System.Data.SqlDbType.Bit);
                result.Add(typeof(byte).Name, System.Data.SqlDbType.TinyInt);
                result.Add(typeof(short).Name, System.Data.SqlDbType.SmallInt);
                result.Add(typeof(int).Name, System.Data.SqlDbType.Int);
                result.Add(typeof(long).Name, System.Data.SqlDbType.BigInt);
                // DateTime maps to DateTime2, not DateTime. A DateTime column read through
                // htSqlToCS and mapped back here therefore comes out as DateTime2.
                result.Add(typeof(System.DateTime).Name, System.Data.SqlDbType.DateTime2);
                result.Add(typeof(System.TimeSpan).Name, System.Data.SqlDbType.Time);
                result.Add(typeof(System.DateTimeOffset).Name, System.Data.SqlDbType.DateTimeOffset);
                result.Add(typeof(decimal).Name, System.Data.SqlDbType.Decimal);
                result.Add(typeof(double).Name, System.Data.SqlDbType.Float);
                result.Add(typeof(float).Name, System.Data.SqlDbType.Real);
                // typeof(byte[]).Name is "Byte[]", so only a byte array matches this key; other
                // array element types fall through to the default.
                result.Add(typeof(byte[]).Name, System.Data.SqlDbType.VarBinary);
                result.Add(typeof(System.Guid).Name, System.Data.SqlDbType.UniqueIdentifier);
                result.Add(typeof(System.Data.DataTable).Name, System.Data.SqlDbType.Structured);
                _htCSToSql = result;
                return _htCSToSql;
            }
        }
        /// <summary>
        /// 将C#类型转换为 SqlDbType.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>SqlDbType.</returns>
        public static System.Data.SqlDbType GetSqlDbType(Type t)
        {
            // NVarChar remains the result when t is null (the loop body never runs) or when no
            // name in the chain matches.
            System.Data.SqlDbType result = System.Data.SqlDbType.NVarChar;
            // The type and each base type are tried by simple Name, not full name, so a type from
            // any namespace whose Name matches a key gets that key's SqlDbType. A subclass of
            // DataTable reaches the "DataTable" key through BaseType and maps to Structured, and a
            // Nullable<T> is looked up as its T.
            for (Type dt = t is null ? t : Nullable.GetUnderlyingType(t) ?? t; dt != null; dt = dt.BaseType)
            {
                System.Data.SqlDbType sdt;
                // A matching name ends the search at once. For example, int? is unwrapped to
                // Int32, matches "Int32" and gives Int.
                if (htCSToSql.TryGetValue(dt.Name, out sdt))
                {
                    result = sdt;
                    break;
                }
                else if (dt.IsValueType)
                {
                    // An unmatched value type stops the walk. Its base chain holds only ValueType,
                    // Enum or Object, and none of these are keys. For example, uint has Name
                    // "UInt32", which is not a key, so it gives NVarChar; an enum type also gives
                    // NVarChar.
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Cached table from the MsSqlType enum to the CLR types used when reading such columns,
        /// built on the first read of htMsSqlToCS.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Gardavia.DB.MsSql.MsSqlType, Type> _htMsSqlToCS;
        private static System.Collections.Generic.Dictionary<Gardavia.DB.MsSql.MsSqlType, Type> htMsSqlToCS 
        {
            get 
            {
                if (_htMsSqlToCS != null)
                    return _htMsSqlToCS;
                // Beyond the base types, sysname reads as string and numeric reads as decimal.
                // hierarchyid, geography and geometry read as the Microsoft.SqlServer.Types
                // structs.
                var result = new System.Collections.Generic.Dictionary<Gardavia.DB.MsSql.MsSqlType, Type>();
                result.Add(MsSqlType.@char, typeof(string));
                result.Add(MsSqlType.varchar, typeof(string));
                result.Add(MsSqlType.nchar, typeof(string));
                result.Add(MsSqlType.nvarchar, typeof(string));
                result.Add(MsSqlType.sysname, typeof(string));
                result.Add(MsSqlType.bit, typeof(bool));
                result.Add(MsSqlType.tinyint, typeof(byte));
                result.Add(MsSqlType.smallint, typeof(Int16));
                result.Add(MsSqlType.@int, typeof(Int32));
                result.Add(MsSqlType.bigint, typeof(Int64));
                // time is read as TimeSpan, as SqlDbType.Time is in htSqlToCS.
                result.Add(MsSqlType.time, typeof(TimeSpan));
                result.Add(MsSqlType.date, typeof(DateTime));
                result.Add(MsSqlType.smalldatetime, typeof(DateTime));
                result.Add(MsSqlType.datetime, typeof(DateTime));
                result.Add(MsSqlType.datetime2, typeof(DateTime));
                result.Add(MsSqlType.datetimeoffset, typeof(DateTimeOffset));
                result.Add(MsSqlType.@decimal, typeof(decimal));
                result.Add(MsSqlType.numeric, typeof(decimal));
                result.Add(MsSqlType.smallmoney, typeof(decimal));
                result.Add(MsSqlType.money, typeof(decimal));
                result.Add(MsSqlType.@float, typeof(double));
                result.Add(MsSqlType.real, typeof(float));
                result.Add(MsSqlType.binary, typeof(byte[]));
                result.Add(MsSqlType.varbinary, typeof(byte[]));
                // timestamp gives byte[] here, while SqlDbType.Timestamp gives long in htSqlToCS.
                result.Add(MsSqlType.timestamp, typeof(byte[]));
                result.Add(MsSqlType.uniqueidentifier, typeof(Guid));
                // xml is typed as XmlElement; htCSToMsSql maps the name "XmlElement" back to xml.
                result.Add(MsSqlType.xml, typeof(XmlElement));
                result.Add(MsSqlType.hierarchyid, typeof(SqlHierarchyId));
                result.Add(MsSqlType.geography, typeof(SqlGeography));
                result.Add(MsSqlType.geometry, typeof(SqlGeometry));
                result.Add(MsSqlType.sql_variant, typeof(object));
                _htMsSqlToCS = result;
                return _htMsSqlToCS;
            }
        }
        /// <summary>
        /// 获取对应C#类型.
        /// </summary>
        /// <param name="mdt">The mdt.</param>
        /// <returns>Type.</returns>
        public static Type GetCSType(this MsSqlType mdt)
        {
            // As an extension method this is called as mdt.GetCSType(). Any MsSqlType member not
            // entered in htMsSqlToCS returns typeof(string).
            System.Type result = typeof(string);
            System.Type tp;
            if (htMsSqlToCS.TryGetValue(mdt, out tp))
            {
                result = tp;
            }
            return result;
        }


        /// <summary>
        /// Cached table from a CLR type's simple name to MsSqlType, filled on the first read of
        /// htCSToMsSql.
        /// </summary>
        private static Dictionary<string, MsSqlType> _htCSToMsSql;
        private static Dictionary<string, MsSqlType> htCSToMsSql
        {
            get
            {
                if (_htCSToMsSql != null)
                    return _htCSToMsSql;
                // Keys are written as literal CLR names rather than typeof(...).Name, except for
                // the byte array key.
                var result = new Dictionary<string, MsSqlType>();
                result.Add("String", MsSqlType.nvarchar);
                result.Add("Boolean", MsSqlType.bit);
                result.Add("Byte", MsSqlType.tinyint);
                result.Add("Int16", MsSqlType.smallint);
                result.Add("Int32", MsSqlType.@int);
                result.Add("Int64", MsSqlType.bigint);
                result.Add("DateTime", MsSqlType.datetime2);
                result.Add("DateTimeOffset", MsSqlType.datetimeoffset);
                result.Add("Decimal", MsSqlType.@decimal);
                // Both Double and Single map to float. A real column therefore reads as float via
                // htMsSqlToCS but maps back here as float, not real.
                result.Add("Double", MsSqlType.@float);
                result.Add("Single", MsSqlType.@float);
                // typeof(byte[]).Name evaluates to "Byte[]", the only array key in this table.
                result.Add(typeof(byte[]).Name, MsSqlType.varbinary);
                result.Add("Guid", MsSqlType.uniqueidentifier);
                // XmlElement is a reference type, so a class derived from it reaches this key
                // through the BaseType walk in GetMsSqlType.
                result.Add("XmlElement", MsSqlType.xml);
                result.Add("SqlHierarchyId", MsSqlType.hierarchyid);
                result.Add("SqlGeography", MsSqlType.geography);
                result.Add("SqlGeometry", MsSqlType.geometry);
                _htCSToMsSql = result;
                return _htCSToMsSql;
            }
        }
        /// <summary>
        /// 将C#类型转换为 MsSqlType.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns>MsSqlType.</returns>
        static public MsSqlType GetMsSqlType(this Type t)
        {
            // nvarchar is returned for a null Type and for any type whose name chain has no key
            // here. TimeSpan has no key, so a time column read as TimeSpan maps back to nvarchar.
            MsSqlType result = MsSqlType.nvarchar;
            // Same Nullable unwrapping and base-type walk as GetSqlDbType(Type), but matched
            // against htCSToMsSql. For example, long? unwraps to Int64 and gives bigint.
            for (Type dt = t is null ? t : Nullable.GetUnderlyingType(t) ?? t; dt != null; dt = dt.BaseType)
            {
                MsSqlType mdt;
                // The first name in the chain that is a key decides the result; names further up
                // the chain are not examined.
                if (htCSToMsSql.TryGetValue(dt.Name, out mdt))
                {
                    result = mdt;
                    break;
                }
                else if (dt.IsValueType)
                {
                    // Stopping at the first unmatched value type gives nvarchar for types such as
                    // uint, char or any enum.
                    break;
                }
            }
            return result;
        }

        #endregion

    }
}
