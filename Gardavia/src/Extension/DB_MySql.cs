// ------------------------------------------------------------------------------
//        引用
// ------------------------------------------------------------------------------
using MySql.Data.MySqlClient;
using System.Data;
using System;
using System.Collections.Generic;
using MySql.Data.Types;

namespace Gardavia.Extension
{
    // ------------------------------------------------------------------------------
    /// <summary>
    /// MySQL数据库类型与DbType、.NET类型之间的转换
    /// </summary>
    // ------------------------------------------------------------------------------
    public class DB_MySql
    {
        // ------------------------------------------------------------------------------
        // MySqlType到DbType的映射表
        // ------------------------------------------------------------------------------
        private static Dictionary<MySqlDbType, DbType> _htMySqlToDb;
        /// <summary>
        /// Built on the first read and kept in _htMySqlToDb, so later reads return the same
        /// dictionary. Several MySQL text types share a DbType, so converting there and back can
        /// change the type: VarChar maps to AnsiString, and GetMySqlDbType(DbType.AnsiString)
        /// returns VarString.
        /// </summary>
        protected static Dictionary<MySqlDbType, DbType> htMySqlToDb
        {
            get
            {
                if (_htMySqlToDb != null)
                    return _htMySqlToDb;
                // A collection initializer calls Add for each entry, so a key listed twice here
                // would throw ArgumentException on the first read of the property.
                _htMySqlToDb = new Dictionary<MySqlDbType, DbType>
                {
                    { MySqlDbType.JSON, DbType.String },
                    { MySqlDbType.VarChar, DbType.AnsiString },
                    { MySqlDbType.VarString, DbType.String },
                    { MySqlDbType.String, DbType.StringFixedLength },
                    { MySqlDbType.TinyText, DbType.String },
                    { MySqlDbType.MediumText, DbType.String },
                    { MySqlDbType.Text, DbType.AnsiString },
                    { MySqlDbType.LongText, DbType.String },
                    { MySqlDbType.Bit, DbType.Boolean },
                    { MySqlDbType.Byte, DbType.SByte },
                    { MySqlDbType.UByte, DbType.Byte },
                    { MySqlDbType.Int16, DbType.Int16 },
                    { MySqlDbType.UInt16, DbType.UInt16 },
                    { MySqlDbType.Int24, DbType.Int32 },
                    { MySqlDbType.UInt24, DbType.UInt32 },
                    { MySqlDbType.Int32, DbType.Int32 },
                    { MySqlDbType.UInt32, DbType.UInt32 },
                    { MySqlDbType.Int64, DbType.Int64 },
                    { MySqlDbType.UInt64, DbType.UInt64 },
                    { MySqlDbType.Enum, DbType.UInt16 },
                    { MySqlDbType.Set, DbType.UInt64 },
                    { MySqlDbType.Binary, DbType.Binary },
                    { MySqlDbType.VarBinary, DbType.Binary },
                    { MySqlDbType.TinyBlob, DbType.Binary },
                    { MySqlDbType.MediumBlob, DbType.Binary },
                    { MySqlDbType.Blob, DbType.Binary },
                    { MySqlDbType.LongBlob, DbType.Binary },
                    { MySqlDbType.Timestamp, DbType.DateTime2 },
                    { MySqlDbType.Time, DbType.Time },
                    { MySqlDbType.Date, DbType.Date },
                    { MySqlDbType.Year, DbType.Date },
                    { MySqlDbType.Newdate, DbType.Date },
                    { MySqlDbType.DateTime, DbType.DateTime },
                    { MySqlDbType.Decimal, DbType.Decimal },
                    { MySqlDbType.NewDecimal, DbType.Decimal },
                    { MySqlDbType.Float, DbType.Single },
                    { MySqlDbType.Double, DbType.Double },
                    { MySqlDbType.Guid, DbType.Guid },
                    { MySqlDbType.Geometry, DbType.Object }
                };
                return _htMySqlToDb;
            }
        }
        /// <summary>
        /// 根据MySql类型获取对应的DbType类型
        /// </summary>
        public static DbType GetDbType(MySqlDbType mdt)
        {
            // This is the fallback for any MySqlDbType missing from the table, and callers cannot
            // tell it from a real mapping to String; JSON, for example, also yields DbType.String.
            DbType result = DbType.String;
            if (htMySqlToDb.TryGetValue(mdt, out var value))
            {
                result = value;
            }
            return result;

        }

        // ------------------------------------------------------------------------------
        // DbType到MySqlType的映射表
        // ------------------------------------------------------------------------------
        private static Dictionary<DbType, MySqlDbType> _htDbToMySql;
        /// <summary>
        /// Cached the same way as htMySqlToDb. Several DbTypes collapse onto one MySQL type:
        /// AnsiString, String and Xml give VarString, DateTime2 and DateTimeOffset give Timestamp,
        /// and Decimal, VarNumeric and Currency give Decimal. Going back through GetDbType returns
        /// only one of each group, so DateTimeOffset becomes Timestamp and then DateTime2.
        /// </summary>
        protected static Dictionary<DbType, MySqlDbType> htDbToMySql
        {
            get
            {
                if (_htDbToMySql != null)
                    return _htDbToMySql;
                // Object maps to Blob, and htMySqlToDb maps Blob to Binary, so DbType.Object
                // becomes DbType.Binary after converting there and back.
                _htDbToMySql = new Dictionary<DbType, MySqlDbType>
                {
                    { DbType.AnsiStringFixedLength, MySqlDbType.String},
                    { DbType.AnsiString, MySqlDbType.VarString },
                    { DbType.StringFixedLength, MySqlDbType.String },
                    { DbType.String, MySqlDbType.VarString },
                    { DbType.Boolean, MySqlDbType.Bit },
                    { DbType.Byte, MySqlDbType.UByte },
                    { DbType.SByte, MySqlDbType.Byte },
                    { DbType.Int16, MySqlDbType.Int16 },
                    { DbType.Int32, MySqlDbType.Int32 },
                    { DbType.Int64, MySqlDbType.Int64 },
                    { DbType.UInt16, MySqlDbType.UInt16 },
                    { DbType.UInt32, MySqlDbType.UInt32 },
                    { DbType.UInt64, MySqlDbType.UInt64 },
                    { DbType.Binary, MySqlDbType.VarBinary },
                    { DbType.Time, MySqlDbType.Time },
                    { DbType.Date, MySqlDbType.Date },
                    { DbType.DateTime, MySqlDbType.DateTime },
                    { DbType.DateTime2, MySqlDbType.Timestamp },
                    { DbType.DateTimeOffset, MySqlDbType.Timestamp },
                    { DbType.Decimal, MySqlDbType.Decimal },
                    { DbType.VarNumeric, MySqlDbType.Decimal },
                    { DbType.Currency, MySqlDbType.Decimal },
                    { DbType.Double, MySqlDbType.Double },
                    { DbType.Single, MySqlDbType.Float },
                    { DbType.Guid, MySqlDbType.Guid },
                    { DbType.Xml, MySqlDbType.VarString },
                    { DbType.Object, MySqlDbType.Blob },
                };
                return _htDbToMySql;
            }
        }
        /// <summary>
        /// 根据DbType类型获取MySql类型
        /// </summary>
        public static MySqlDbType GetMySqlDbType(DbType dbt)
        {
            // The fallback here is the MySQL String type, unlike the VarChar fallback of the Type
            // overload. It is reached only for a DbType value that has no entry, such as an
            // integer cast to DbType.
            MySqlDbType result = MySqlDbType.String;
            if (htDbToMySql.TryGetValue(dbt, out var value))
            {
                result = value;
            }
            return result;

        }

        // ------------------------------------------------------------------------------
        // MySqlType到CS类型的映射表
        // ------------------------------------------------------------------------------
        private static Dictionary<MySqlDbType, Type> _htMySqlToCS;
        /// <summary>
        /// Built once through ??= on the first read. Signedness is lost for one-byte columns,
        /// because Byte and UByte both give byte. Float gives double, and htCSToMySql maps double
        /// to Double, so GetMySqlDbType(GetCSType(MySqlDbType.Float)) returns Double. Enum gives
        /// long and Set gives string.
        /// </summary>
        protected static Dictionary<MySqlDbType, Type> htMySqlToCS
        {
            get
            {
                // Time is given as TimeSpan, and TimeSpan has no key in htCSToMySql, so passing
                // GetCSType(MySqlDbType.Time) back to GetMySqlDbType(Type) yields VarChar.
                _htMySqlToCS ??= new Dictionary<MySqlDbType, Type>
                    {
                        { MySqlDbType.String, typeof(string) },
                        { MySqlDbType.VarString, typeof(string) },
                        { MySqlDbType.Text, typeof(string) },
                        { MySqlDbType.TinyText, typeof(string) },
                        { MySqlDbType.MediumText, typeof(string) },
                        { MySqlDbType.LongText, typeof(string) },
                        { MySqlDbType.VarChar, typeof(string) },
                        { MySqlDbType.JSON, typeof(string) },
                        { MySqlDbType.Binary, typeof(byte[]) },
                        { MySqlDbType.Blob, typeof(byte[]) },
                        { MySqlDbType.TinyBlob, typeof(byte[]) },
                        { MySqlDbType.MediumBlob, typeof(byte[]) },
                        { MySqlDbType.LongBlob, typeof(byte[]) },
                        { MySqlDbType.VarBinary, typeof(byte[])},
                        { MySqlDbType.Bit, typeof(bool) },
                        { MySqlDbType.Byte, typeof(byte) },
                        { MySqlDbType.UByte, typeof(byte) },
                        { MySqlDbType.Date, typeof(DateTime) },
                        { MySqlDbType.DateTime, typeof(DateTime) },
                        { MySqlDbType.Time, typeof(TimeSpan) },
                        { MySqlDbType.Newdate, typeof(DateTime) }, 
                        { MySqlDbType.Timestamp, typeof(DateTime) },
                        { MySqlDbType.Decimal, typeof(decimal) },
                        { MySqlDbType.Float, typeof(double) },
                        { MySqlDbType.Double, typeof(double)},
                        { MySqlDbType.NewDecimal, typeof(decimal) },
                        { MySqlDbType.Guid, typeof(Guid) },
                        { MySqlDbType.Int16, typeof(short) },
                        { MySqlDbType.Int24, typeof(int) },
                        { MySqlDbType.Int32, typeof(int) },
                        { MySqlDbType.Int64, typeof(long) },
                        { MySqlDbType.UInt16, typeof(ushort) },
                        { MySqlDbType.UInt24, typeof(uint) },
                        { MySqlDbType.UInt32, typeof(uint) },
                        { MySqlDbType.UInt64, typeof(ulong) },
                        { MySqlDbType.Enum, typeof(long) },
                        { MySqlDbType.Geometry, typeof(MySqlGeometry) },
                        { MySqlDbType.Year, typeof(DateTime) },
                        { MySqlDbType.Set, typeof(string) }
                    };
                return _htMySqlToCS;
            }
        }
        /// <summary>
        /// 根据MySql类型获取CS类型
        /// </summary>
        public static Type GetCSType(MySqlDbType mdt)
        {
            // Any MySQL type without an entry is read as string, the same type that text columns
            // get.
            Type result = typeof(string);
            if (htMySqlToCS.TryGetValue(mdt, out var value))
            {
                result = value;
            }
            return result;

        }

        // ------------------------------------------------------------------------------
        // CS类型到MySqlType的映射表
        // ------------------------------------------------------------------------------
        private static Dictionary<Type, MySqlDbType> _htCSToMySql;
        /// <summary>
        /// Keys are exact Type objects, so lookups match only these types; a nullable such as int? is
        /// looked up as its int. A subclass or sbyte falls back to VarChar in GetMySqlDbType.
        /// </summary>
        protected static Dictionary<Type, MySqlDbType> htCSToMySql
        {
            get
            {
                if (_htCSToMySql != null)
                    return _htCSToMySql;
                // The keys are fifteen CLR types; char, TimeSpan, DateTimeOffset, MySqlGeometry
                // and enum types are not among them. typeof(byte) maps to MySqlDbType.Byte, which
                // htMySqlToDb turns into DbType.SByte.
                _htCSToMySql = new Dictionary<Type, MySqlDbType>
                {
                    { typeof(bool), MySqlDbType.Bit },
                    { typeof(byte), MySqlDbType.Byte },
                    { typeof(byte[]), MySqlDbType.VarBinary },
                    { typeof(DateTime), MySqlDbType.DateTime },
                    { typeof(decimal), MySqlDbType.Decimal },
                    { typeof(double), MySqlDbType.Double },
                    { typeof(float), MySqlDbType.Float },
                    { typeof(Guid), MySqlDbType.Guid },
                    { typeof(int), MySqlDbType.Int32 },
                    { typeof(long), MySqlDbType.Int64 },
                    { typeof(short), MySqlDbType.Int16 },
                    { typeof(uint), MySqlDbType.UInt32 },
                    { typeof(ulong), MySqlDbType.UInt64 },
                    { typeof(ushort), MySqlDbType.UInt16 },
                    { typeof(string), MySqlDbType.VarChar }
                };
                return _htCSToMySql;
            }
        }
        /// <summary>
        /// 根据CS类型获取MySql类型
        /// </summary>
        public static MySqlDbType GetMySqlDbType(Type t)
        {
            // VarChar is also the entry for string, so an unknown type is handled the same way as
            // text.
            MySqlDbType result = MySqlDbType.VarChar;
            // Nullable.GetUnderlyingType returns null for a type that is not Nullable<T>, so ?? t
            // looks up t itself; it throws ArgumentNullException when t is null. An enum type is
            // not replaced by its integer type, so typeof(DayOfWeek) gives VarChar.
            if (htCSToMySql.TryGetValue(Nullable.GetUnderlyingType(t) ?? t, out var value))
            {
                result = value;
            }
            return result;

        }

    }

}
