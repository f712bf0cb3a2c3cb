/*
 * Extension methods that turn object sequences into DataTable rows by reflection, add small list
 * helpers, flatten Json.NET token trees into plain lists, dictionaries and primitive values, and
 * render .NET values as SQL Server literal text and parse such text back. The literal writers form
 * a dispatch chain: the object overload picks the SqlDbType from the runtime type, then routes
 * value types, strings and byte arrays to their own overloads. Combinations those overloads do not
 * handle come back as the DBBase marker strings instead of an exception. Mappings between DbType,
 * SqlDbType and CLR types are delegated to DB_MsSql, and no state is kept between calls.
 */
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;
using Gardavia;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Gardavia.Extension
{
    /// <summary>
    /// IEnumerable类型的扩展
    /// </summary>
    public static class Ext_IEnumerable
    {
        /// <summary>
        /// 判断obj对象是否存在于enumerable中
        /// </summary>
        /// <param name="list"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool Contains(this IEnumerable list, object obj)
        {
            // Compares with object.Equals, so two nulls match and boxed values compare by value;
            // it stops at the first match.
            return list.Cast<object>().Any(item => object.Equals(item, obj));
        }

        /// <summary>
        /// 获取根元素类型
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static Type GetRootItemType(this IEnumerable list)
        {
            // Walks every non-null item and moves toward the base type: for items Dog then Animal,
            // rtn starts as Dog, Dog.IsSubclassOf(Animal) holds, so rtn becomes Animal; for Animal
            // then Dog it stays Animal. An unrelated type later in the list does not replace the
            // current one.
            Type rtn = null;
            foreach (var item in list)
            {
                if (item == null) continue;
                var itemType = item.GetType();
                if (rtn == null || rtn.IsSubclassOf(itemType)) rtn = itemType;
            }
            // With an empty or all-null list there is no runtime type to read, so the declared
            // element type is taken from the sequence's IEnumerable<T> interface through
            // AsQueryable.
            return rtn ?? list.AsQueryable().ElementType;
        }

        /// <summary>
        /// 复制到数据表
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DataTable CopyToDataTable(this IEnumerable list, DataTable dt)
        {
            // The list is enumerated here and again below when filling rows, so it must yield the
            // same items on each pass.
            var itemType = GetRootItemType(list);
            // Only public instance properties whose getter takes no parameters are kept, which
            // leaves indexers out.
            var properties = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.GetField | BindingFlags.FlattenHierarchy).Where(pi => pi.GetMethod?.GetParameters().Length is 0).ToList();
            foreach (var item in properties)
            {
                // A column already in dt with the same friendly name keeps its existing type, so a
                // caller can shape the table beforehand.
                if (dt.Columns.Contains(item.GetFriendlyName())) continue;
                if (!item.CanRead) continue;
                // DataColumn does not accept Nullable<T>, so a nullable property becomes a column
                // of its underlying type and its null values are stored as DBNull below.
                if (item.PropertyType.IsGenericType && item.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    dt.Columns.Add(item.GetFriendlyName(), item.PropertyType.GetGenericArguments()[0]);
                else
                    dt.Columns.Add(item.GetFriendlyName(), item.PropertyType);
            }
            // Without any column there is nothing to fill, and the table is returned unchanged.
            if (dt.Columns.Count is 0) return dt;
            foreach (var item in list)
            {
                if (item == null) continue;
                var row = dt.NewRow();
                // Every column of dt is filled, including ones the caller added beforehand; each
                // is looked up on the item by column name.
                foreach (DataColumn dc in dt.Columns)
                {
                    row[dc.ColumnName] = item.GetPropertyValue(dc.ColumnName) ?? DBNull.Value;//列取不到值，补充为DBNull
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// 转换为数据表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable ConvertToDataTable(this IEnumerable list)
        {
            // The table is named after the root item type, which CopyToDataTable then computes
            // again for the columns.
            var itemType = GetRootItemType(list);
            var dt = new DataTable(itemType.GetFriendlyName());
            list.CopyToDataTable(dt);
            return dt;
        }

        /// <summary>
        /// 把数据扩展到行数的整数倍
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="me"></param>
        /// <param name="rowLength">行数</param>
        /// <returns></returns>
        public static List<T> ToFixedList<T>(this IEnumerable<T> me, int rowLength)
        {
            // Copies into a new list and pads it with default(T) until its count is a multiple of
            // rowLength: 7 items with rowLength 3 become 9, with two defaults at the end. An empty
            // sequence stays empty, and a rowLength of zero throws DivideByZeroException.
            var enumerable = me.ToList();
            while (enumerable.Count % rowLength is not 0) enumerable.Add(default);
            return enumerable;
        }

        /// <summary>
        /// 转换类型 如list里有null则自动删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="me"></param>
        /// <param name="Converter"></param>
        /// <returns></returns>
        public static List<TResult> Map<T, TResult>(this IEnumerable<T> me, Converter<T, TResult> Converter)
        {
            var tg = new List<TResult>();

            foreach (var item in me)
            {
                // Null results of the converter are dropped, not null inputs; when TResult is a
                // non-nullable value type the check always passes, so every item is kept.
                var mapped = Converter(item);
                if (mapped is not null)
                {
                    tg.Add(mapped);
                }
            }
            return tg;
        }
    }

    /// <summary>
    /// IList类型的扩展
    /// </summary>
    public static class Ext_IList
    {
        /// <summary>
        /// 新增不存在的值
        /// </summary>
        /// <param name="list"></param>
        /// <param name="value"></param>
        public static void AddUnique(this IList list, object value)
        {
            // The list's own IList.Contains is used here, since an instance method takes
            // precedence over an extension method of the same shape.
            if (!list.Contains(value)) list.Add(value);
        }

        /// <summary>
        /// 传统的index循环取值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static T IndexOf_ByCycle<T>(this IList<T> list, int index)
        {
            // An empty list or a negative index yields default(T); otherwise the index wraps
            // around, so for 3 items index 7 reads list[1].
            if (list.Count > 0 && index > -1)
            {
                return list[index % list.Count];
            }
            else
            {
                return default;
            }
        }
    }

    /// <summary>
    /// Json扩展
    /// </summary>
    public static class Ext_Json
    {
        /// <summary>
        /// 转换为json字符串
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static string ToJsonStr(this object me)
        {
            // Serializes with Json.NET's default settings.
            return JsonConvert.SerializeObject(me);
        }

        /// <summary>
        /// 从Json字符串转换为对象
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static object FromJsonStr(this string json)
        {
            if (json is null) return null;
            // The text is parsed into a token tree and converted so callers get nested
            // IList<object> and IDictionary<string, object> values with primitives at the leaves
            // instead of Json.NET types; a token of another kind throws
            // ArgumentOutOfRangeException.
            var jToken = JsonConvert.DeserializeObject<JToken>(json);
            return jToken switch
            {
                JArray jArray => jArray.ToJList(),
                JObject jObject => jObject.ToJDic(),
                JValue jValue => jValue.Value,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        /// <summary>
        /// JArray转换为IList<object>
        /// </summary>
        /// <param name="me"></param>
        /// <returns>IList<object></returns>
        public static IList<object> ToJList(this JArray me)
        {
            // Each element is converted the same way as in FromJsonStr, recursing into nested
            // arrays and objects, and element order is kept.
            return me.Select(jToken => jToken switch
            {
                JArray jArray => jArray.ToJList(),
                JObject jObject => jObject.ToJDic(),
                JValue jValue => jValue.Value,
                _ => throw new ArgumentOutOfRangeException(),
            }).ToList();
        }

        /// <summary>
        /// JObject转换为IDictionary<string, object>
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static IDictionary<string, object> ToJDic(this JObject me)
        {
            // Each property value is converted recursively like the array elements and stored
            // under its key by indexer.
            var rtn = new Dictionary<string, object>();
            foreach (var item in me)
            {
                rtn[item.Key] = item.Value switch
                {
                    JArray jArray => jArray.ToJList(),
                    JObject jObject => jObject.ToJDic(),
                    JValue jValue => jValue.Value,
                    _ => rtn[item.Key],
                };
            }
            return rtn;
        }

        /// <summary>
        /// 通过序列化和反序列化复制一个新对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="me"></param>
        /// <returns></returns>
        public static T DeepCloneByJson<T>(this T me)
        {
            // The copy goes through a JSON round trip, so only what Json.NET serializes survives,
            // and the result is built as the static type T rather than the runtime type of me.
            if (me is null) return default;
            var val = JsonConvert.SerializeObject(me);
            return JsonConvert.DeserializeObject<T>(val);
        }
    }

    /// <summary>
    /// MsSql的扩展
    /// </summary>
    public static class Ext_MsSql
    {
        /// <summary>
        /// 将DbType转换为SqlDbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static SqlDbType ConvertToSqlDbType(this DbType me)
        {
            // This and the next three type conversions only forward to DB_MsSql.
            return DB_MsSql.GetSqlDbType(me);
        }

        /// <summary>
        /// 将SqlDbType转换为DbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static DbType ConvertToDbType(this SqlDbType me)
        {
            return DB_MsSql.GetDbType(me);
        }

        /// <summary>
        /// 将SqlDbType转换为C#类型
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static Type ConvertToCSType(this SqlDbType me)
        {
            return DB_MsSql.GetCSType(me);
        }

        /// <summary>
        /// 将C#类型转换为SqlDbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static SqlDbType ConvertToSqlDbType(this Type me)
        {
            return DB_MsSql.GetSqlDbType(me);
        }

        #region 将.net各类型格式化为MsSql传输格式
        /// <summary>
        /// 将值元素化为MsSql的传输格式
        /// </summary>
        /// <param name="me"></param>
        /// <param name="sdt"></param>
        /// <returns></returns>
        public static string ConvertToMsSqlON(this ValueType me, SqlDbType sdt)
        {
            switch (me)
            {
                // Boolean and Byte are widened to int and sent back through this overload, where
                // they take the default branch; true with SqlDbType.Bit is therefore rendered from
                // the int 1.
                case Boolean or Byte:
                    var int32 = Convert.ToInt32(me);
                    return int32.ConvertToMsSqlON(sdt);
                default:
                    switch (sdt)
                    {
                        case SqlDbType.BigInt:
                        case SqlDbType.Bit:
                        case SqlDbType.Decimal:
                        case SqlDbType.Float:
                        case SqlDbType.Int:
                        case SqlDbType.Money:
                        case SqlDbType.Real:
                        case SqlDbType.SmallInt:
                        case SqlDbType.TinyInt:
                            // Numeric targets use the ToSqlText output without quotes.
                            return Ext_DB.ToSqlText(me);
                        case SqlDbType.Char:
                        case SqlDbType.DateTime:
                        case SqlDbType.DateTime2:
                        case SqlDbType.DateTimeOffset:
                        case SqlDbType.Time:
                        case SqlDbType.NChar:
                        case SqlDbType.NText:
                        case SqlDbType.NVarChar:
                        case SqlDbType.UniqueIdentifier:
                        case SqlDbType.SmallDateTime:
                        case SqlDbType.Text:
                        case SqlDbType.VarChar:
                            // Values going to text, date or guid columns are rendered as text,
                            // dates in the ISO 8601 form and numbers with the invariant culture,
                            // and then quoted by the string overload.
                            return Ext_DB.ToSqlText(me).ConvertToMsSqlON(sdt);
                        // Binary, XML, variant and unlisted targets return the NonSupportedOutType
                        // marker string rather than throwing.
                        case SqlDbType.Image:
                        case SqlDbType.Timestamp:
                        case SqlDbType.Udt:
                        case SqlDbType.VarBinary:
                        case SqlDbType.Binary:
                        case SqlDbType.Variant:
                        case SqlDbType.Xml:
                        default:
                            return DBBase.NonSupportedOutType;
                    }
            }
        }

        /// <summary>
        /// 将DataRow转化为一条MS-SQL语句伪集合
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static string ConvertToMsSqlON(this DataRow me)
        {
            // Each cell goes through the single-argument object overload, so its SqlDbType comes
            // from the cell's runtime type, and the results are joined with commas in column
            // order.
            var objs = new List<string>();
            for (int i = 0; i < me.Table.Columns.Count; i++)
            {
                objs.Add(me[i].ConvertToMsSqlON());
            }
            return string.Join(",", objs);
        }

        /// <summary>
        /// 将String元素化为MsSql的传输格式
        /// </summary>
        /// <param name="me"></param>
        /// <param name="sdt"></param>
        /// <returns></returns>
        public static string ConvertToMsSqlON(this string me, SqlDbType sdt)
        {
            // A null string becomes the bare keyword NULL.
            if (me is null || Convert.IsDBNull(me)) return "NULL";
            switch (sdt)
            {
                // Quotes are doubled and the text wrapped: O'Brien becomes 'O''Brien' for VarChar
                // or date and guid types, and N'O''Brien' for NVarChar, NChar or NText, the prefix
                // marking a Unicode literal.
                case SqlDbType.Char:
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.DateTimeOffset:
                case SqlDbType.Time:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.UniqueIdentifier:
                case SqlDbType.SmallDateTime:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                    //单引号替换
                    var tg = "'" + me.Replace("'", "''") + "'";
                    //N标识符处理
                    switch (sdt)
                    {
                        case SqlDbType.NChar or SqlDbType.NText or SqlDbType.NVarChar:
                            tg = "N" + tg;
                            break;
                        default:
                            break;
                    }
                    return tg;
                // Numeric, binary and other targets are refused for a string value with the
                // NonSupportedOutType marker; the text is not checked for being a number.
                case SqlDbType.BigInt:
                case SqlDbType.Binary:
                case SqlDbType.Bit:
                case SqlDbType.Decimal:
                case SqlDbType.Float:
                case SqlDbType.Image:
                case SqlDbType.Int:
                case SqlDbType.Money:
                case SqlDbType.Real:
                case SqlDbType.SmallInt:
                case SqlDbType.Timestamp:
                case SqlDbType.TinyInt:
                case SqlDbType.Udt:
                case SqlDbType.VarBinary:
                case SqlDbType.Variant:
                case SqlDbType.Xml:
                default:
                    return DBBase.NonSupportedOutType;
            }
        }

        /// <summary>
        /// 将对象元素化为MsSql的传输格式
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static string ConvertToMsSqlON(this object me)
        {
            // The SqlDbType is inferred from the runtime type through DB_MsSql, so me must not be
            // null, because GetType is called on it.
            var sft = me.GetType().ConvertToSqlDbType();
            return me.ConvertToMsSqlON(sft);
        }

        /// <summary>
        /// 将对象元素化为MsSql的传输格式
        /// </summary>
        /// <param name="me"></param>
        /// <param name="sdt"></param>
        /// <returns></returns>
        public static string ConvertToMsSqlON(this object me, SqlDbType sdt)
        {
            switch (me)
            {
                // Value types are routed first, so the DBNull, string and byte array checks below
                // apply only to reference values.
                case ValueType valueType:
                    return valueType.ConvertToMsSqlON(sdt);
                default:
                    if (me is DBNull || Convert.IsDBNull(me)) return "NULL";
                    switch (me)
                    {
                        case string str:
                            return str.ConvertToMsSqlON(sdt);
                        case byte[] ary:
                            return ConvertToMsSqlON(sdt, ary);
                        default:
                            break;
                    }
                    // Any other reference type, such as a list or a custom class, yields the
                    // NonSupportedInType marker.
                    return DBBase.NonSupportedInType;
            }
        }

        /// <summary>
        /// 将Byte[]元素化为MsSql的传输格式
        /// </summary>
        /// <param name="sdt"></param>
        /// <param name="ary"></param>
        /// <returns></returns>
        public static string ConvertToMsSqlON(SqlDbType sdt, params byte[] ary)
        {
            // Starts as the NonSupportedOutType marker, which is kept for every target type except
            // the binary ones and UniqueIdentifier.
            string rtn = DBBase.NonSupportedOutType;
            switch (sdt)
            {
                case SqlDbType.Binary:
                case SqlDbType.Image:
                case SqlDbType.VarBinary:
                    rtn = string.Empty;
                    foreach (var item in ary)
                    {
                        // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives 0x0aff
                        // and an empty array gives just 0x.
                        var itemstr = Convert.ToString(item, 16);
                        if (itemstr.Length < 2) itemstr = "0" + itemstr;
                        rtn += itemstr;
                    }
                    rtn = "0x" + rtn;
                    break;
                default:
                    break;
            }
            // The bytes are written in array order as quoted hex grouped 4-2-2-2-6, so ary must
            // hold at least 16 bytes or indexing throws IndexOutOfRangeException; bytes past the
            // sixteenth are ignored.
            if (sdt == SqlDbType.UniqueIdentifier)
            {
                rtn = "'";
                for (int index = 0; index < 4; index++)
                {
                    rtn += Convert.ToString(ary[index], 16).PadLeft(2, '0');
                }
                rtn += "-";
                for (int index = 4; index < 6; index++)
                {
                    rtn += Convert.ToString(ary[index], 16).PadLeft(2, '0');
                }
                rtn += "-";
                for (int index = 6; index < 8; index++)
                {
                    rtn += Convert.ToString(ary[index], 16).PadLeft(2, '0');
                }
                rtn += "-";
                for (int index = 8; index < 10; index++)//8,9
                {
                    rtn += Convert.ToString(ary[index], 16).PadLeft(2, '0');
                }
                rtn += "-";
                for (int index = 10; index < 16; index++)//{byte[10~15]}
                {
                    rtn += Convert.ToString(ary[index], 16).PadLeft(2, '0');
                }
                rtn += "'";
            }
            return rtn;
        }
        #endregion

        #region 将MsSql传输格式解析为.net各类型
        /// <summary>
        /// 通过MsSql传输格式猜测值元素的SqlDbType
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static SqlDbType GuessSqlDbType(this string me)
        {
            // Null or whitespace becomes an empty string, and surrounding spaces are cut before
            // the prefixes are tested.
            me = string.IsNullOrWhiteSpace(me) ? string.Empty : me.Trim();
            if (me.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return SqlDbType.VarBinary;
            }
            if (me.StartsWith("N'", StringComparison.OrdinalIgnoreCase))//N'
            {
                return SqlDbType.NVarChar;
            }
            if (me.StartsWith('\''))
            {
                return SqlDbType.VarChar;
            }
            // Whole numbers are tested before general numbers, so text passing both checks is
            // reported as BigInt; anything unrecognized is reported as Udt, which TryParseMsSqlON
            // treats as failure.
            if (Ext_String.IsInt(me)) return SqlDbType.BigInt;
            if (Ext_String.IsNum(me)) return SqlDbType.Decimal;
            return SqlDbType.Udt;
        }

        /// <summary>
        /// 将MsSql传输格式解析为.net各类型
        /// </summary>
        /// <param name="me"></param>
        /// <param name="rtn"></param>
        /// <returns></returns>
        public static bool TryParseMsSqlON(this string me, ref object rtn)
        {
            // Same trimming as GuessSqlDbType, so the prefix checks there see the same text.
            me = string.IsNullOrWhiteSpace(me) ? string.Empty : me.Trim();
            if (me.LikeDBNull() || string.Equals(me, "NULL", StringComparison.OrdinalIgnoreCase))
            {
                // A NULL literal yields the string "NULL" in rtn, not null or DBNull, and counts
                // as success.
                rtn = "NULL";
                return true;
            }
            var sdb = me.GuessSqlDbType();
            var ret = true;
            switch (sdb)
            {
                case SqlDbType.VarBinary:
                    // Each pair of hex digits after the 0x prefix forms one byte: 0x0aff has
                    // length 6, giving (6-2)/2 = 2 bytes, 0x0A and 0xFF; a trailing odd digit is
                    // dropped and a non-hex pair throws FormatException.
                    var bytes = new byte[(me.Length - 2) / 2];
                    for (var i = 0; i < bytes.Length; i++)
                    {
                        bytes[i] = Convert.ToByte(me.Substring(2 + i * 2, 2), 16);
                    }
                    rtn = bytes;
                    break;
                case SqlDbType.NVarChar or SqlDbType.VarChar:
                    // The N prefix is removed first, so N'O''Brien' becomes 'O''Brien' and then
                    // O'Brien once the outer quotes are cut.
                    if (me.StartsWith("N", StringComparison.OrdinalIgnoreCase))
                    {
                        me = me.Substring(1, me.Length - 1);
                    }
                    // The outer quotes are cut and doubled quotes restored, which undoes the
                    // escaping done when writing a literal; a lone quote is no literal.
                    if (me.Length < 2) { ret = false; break; }
                    rtn = me.Trim().Substring(1, me.Length - 2).Replace("''", "'");
                    break;
                case SqlDbType.BigInt:
                    // Parses with the current culture; a value beyond the long range throws
                    // OverflowException instead of returning false.
                    rtn = Convert.ToInt64(me);
                    break;
                case SqlDbType.Decimal:
                    // The invariant culture makes the dot the decimal separator whatever the
                    // machine's culture is.
                    rtn = Convert.ToDecimal(me, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                // Unrecognized text returns false and leaves rtn as the caller passed it.
                default:
                    ret = false;
                    break;
            }
            return ret;
        }
        #endregion

        #region MsSql连接生成

        /// <summary>
        /// .Net生成MsSql连接
        /// </summary>
        /// <param name="Server">服务器名[IP]，如果是本地默认就行 (“.”)</param>
        /// <param name="Port">服务器端口</param>
        /// <param name="Uid">登陆名</param>
        /// <param name="Pwd">认证密码</param>
        /// <param name="dbName">库名</param>
        /// <returns></returns>
        public static DbConnection CreateMsSqlConnection(string Server, int Port = 1433, string Uid = "sa", string Pwd = "", string dbName = "master", string Option = "", string AppName = "")
        {
            // The connection is created but not opened; its connection string is built by
            // ConnectionStrings.Common for the MsSql product, and the caller owns opening and
            // disposing it.
            DbConnection rtn = new System.Data.SqlClient.SqlConnection();
            rtn.ConnectionString = ConnectionStrings.Common.GetConnectionString(ConnectionStrings.DBProduct.MsSql, Server, Port, Uid, Pwd, dbName, Option, AppName);
            return rtn;
        }
        #endregion
    }
}
