/*
 * Extension methods that read, copy, convert and reshape ADO.NET rows, tables, views and data
 * sets. Values move between DataRow columns and object properties, ExpandoObjects, XML attributes
 * and delimited text files. The tree methods build DataTable.Select filters from key and parent
 * values and recurse through them. The row-copy, XML and merge helpers fall back to GetColNames or
 * GetColNamesNonPrimary when no column list is given. The DataView overloads mostly delegate to
 * the underlying Table, so they ignore the view's filter; SetDist, ExportToText,
 * ToObservableCollection and FindRows instead work on the rows the view exposes.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Xml;

namespace Gardavia.Extension
{
    /// <summary>ADO.NET数据集扩展</summary>
    public static class Ext_DataSet
    {
        #region DataColMapping

        /// <summary>返回DataColumnMappingCollection中的所有DataSetColumn名</summary>
        /// <param name="dcmc"></param>
        /// <returns></returns>
        public static List<string> GetDataSetColNames(this DataColumnMappingCollection dcmc)
        {
            // Names are returned in collection order; an empty collection gives an empty list.
            List<string> liColName = new List<string>();
            for (int i = 0; i < dcmc.Count; i++)
            {
                DataColumnMapping dcm = dcmc[i];
                liColName.Add(dcm.DataSetColumn);
            }
            return liColName;
        }
        /// <summary>返回DataColumnMappingCollection中的所有SourceColumn名</summary>
        /// <param name="dcmc"></param>
        /// <returns></returns>
        public static List<string> GetSourceColNames(this DataColumnMappingCollection dcmc)
        {
            // Same walk as GetDataSetColNames, but it reads the source side of each mapping.
            List<string> liColName = new List<string>();
            for (int i = 0; i < dcmc.Count; i++)
            {
                DataColumnMapping dcm = dcmc[i];
                liColName.Add(dcm.SourceColumn);
            }
            return liColName;
        }
        #endregion

        #region DataRow

        /// <summary>判断是否不含有效值行</summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static bool LikeDBNull(this DataRow dr)
        {
            // A missing row counts as empty, and so does a row whose table has no columns, because
            // the loop never runs.
            if (dr == null) return true;
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                if (!dr[i].LikeDBNull())
                {
                    //只要有一个字段值不为空就返回false.
                    return false;
                }
            }
            return true;
        }

        /// <summary>判断两个DataRow是否相等</summary>
        /// <param name="dr1"></param>
        /// <param name="dr2"></param>
        /// <param name="ContainsAutoID">数据集中如果包括了自增ID的话,则之默认不参与相等的判断的.如果想一起判断的话,则设置为true</param>
        /// <returns></returns>
        public static bool EqualsTo(this DataRow dr1, DataRow dr2, bool ContainsAutoID = false)
        {
            //EqualsTo(DBNull,LikeDBNull) = true;
            if (dr1.Table.Columns.Count != dr2.Table.Columns.Count) { return false; }
            // Columns are paired by position, not by name, so both tables must list comparable
            // columns in the same order.
            for (int i = 0; i < dr1.Table.Columns.Count; i++)
            {
                // The column is skipped when either side is auto-increment, so two rows that
                // differ only in their generated IDs still compare equal.
                if (!ContainsAutoID && (dr1.Table.Columns[i].AutoIncrement || dr2.Table.Columns[i].AutoIncrement)) continue; //如果不把等自增ID参与比较的话(可能自增ID发生了自增)
                bool isNull1 = dr1[i].LikeDBNull();
                bool isNull2 = dr2[i].LikeDBNull();
                // Two empty values match; one empty value against a filled one is a mismatch.
                if (isNull1 || isNull2)
                {
                    // 不都是空
                    if (isNull1 && isNull2) continue; else return false;
                }
                // Boxed values of different types, such as a long 5 and an int 5, are not equal
                // under Equals, so each value is converted to the other column's type before
                // comparing.
                Type t1 = dr1.Table.Columns[i].DataType;
                Type t2 = dr2.Table.Columns[i].DataType;
                //有可能t1是长型(19),而t2是整型(10)
                //这里要判断类型的直接可表示能力
                if (!dr1[i].Equals(Cast.ChangeType(dr2[i], t1))
                    && !dr2[i].Equals(Cast.ChangeType(dr1[i], t2)))
                    return false;
            }
            return true;
        }

        /// <summary>数据行动态化,可以以m.1形式进行访问数据</summary>
        /// <param name="me"></param>
        /// <param name="ApplyTrim">动态化前是否应用Trim</param>
        /// <param name="EraseSqlInjection">动态化前是否去除Sql注入(DataSet可能用来构造Sql命令); 更多见Ext_DB.EraseSqlInjection</param>
        public static dynamic ToDynamic(this DataRow me, bool ApplyTrim = false, bool EraseSqlInjection = false)
        {
            // ExpandoObject is filled through its IDictionary view so that column names known only
            // at run time become dynamic members.
            IDictionary<string, object> bag = new ExpandoObject();
            foreach (DataColumn dc in me.Table.Columns)
            {
                object dcValue = me[dc.ColumnName];
                // Only string values are changed; numbers, dates and DBNull pass through as
                // stored.
                if (dcValue is string scValue)
                {
                    // Trimming runs before EraseSqlInjection, so that call sees the trimmed text.
                    if (ApplyTrim) scValue = scValue.Trim();
                    if (EraseSqlInjection) scValue = Ext_DB.EraseSqlInjection(scValue);
                    dcValue = scValue;
                }
                bag.Add(dc.ColumnName, dcValue);
            }
            return bag;
        }
        /// <summary>按照主键字段的顺序,获取主键字段的值</summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static object[] GetPrimaryValues(this DataRow dr)
        {
            // The array follows the order of Table.PrimaryKey, which is the order
            // DataRowCollection.Find expects; a table without a key gives an empty array.
            object[] os = new object[dr.Table.PrimaryKey.Length];
            var i = 0;
            foreach (DataColumn dc in dr.Table.PrimaryKey)
            {
                os[i] = dr[dc];
                i++;
            }
            return os;
        }
        /// <summary>使用给定值按序列填充DataRow的各个字段的值,如果给定值大于所给定的字段数则忽略后面的值</summary>
        public static void SetValues(this DataRow dr, params object[] values)
        {
            var colC = dr.ItemArray.Length;
            // The loop stops at the shorter of the two lengths: with 3 columns and 5 values only
            // the first 3 are written, and with 2 values the third column keeps its value.
            for (var i = 0; i < values.Length && i < colC; i++)
            {
                dr[i] = values[i];
            }
        }
        /// <summary>将dr1中值不为null的字段复制到dr2中(注意为了减少异常的发生将过滤dr1,dr2都含有的Columns,同时会过滤掉主键列)</summary>
        /// <param name="dr1">数据行1</param>
        /// <param name="dr2">数据行2</param>
        /// <param name="Columns">需要复制的数据列,如果为空或未指定则复制全部</param>
        public static void CopytoNonPrimary(this DataRow dr1, DataRow dr2, IList<string>? Columns = null)
        {
            // Without an explicit list, the non-key columns of dr1's table are used; a list that
            // is given is used as is, so key columns named in it are copied too.
            if (Columns == null || Columns.Count == 0)
            {
                Columns = GetColNamesNonPrimary(dr1.Table);
            }
            foreach (string ColName in Columns)
            {
                // A name must exist in both tables, otherwise the indexer would throw.
                if (!dr1.Table.Columns.Contains(ColName) || !dr2.Table.Columns.Contains(ColName))
                {
                    continue; //过滤包含列,不包含列的异常将会发生
                }
                //深度复制,引用拷贝
                dr2[ColName] = dr1[ColName] is ICloneable ? ((ICloneable)dr1[ColName]).Clone() : dr1[ColName];
            }
        }

        /// <summary>将dr1中值不为null的字段复制到dr2中(注意为了减少异常的发生将过滤dr1,dr2都含有的Columns);使用该函数时注意源和目录字段不对应的问题(内处会显式转换,这可能会发生异常)</summary>
        /// <param name="dr1">数据行1</param>
        /// <param name="dr2">数据行2</param>
        /// <param name="Columns">需要复制的数据列,如果为空或未指定则复制全部</param>
        public static void Copyto(this DataRow dr1, DataRow dr2, IList<string>? Columns = null)
        {
            // Unlike CopytoNonPrimary, the default list is every column of dr1's table, key
            // columns included.
            if (Columns == null || Columns.Count == 0)
            {
                Columns = GetColNames(dr1.Table);
            }
            foreach (string ColName in Columns)
            {
                // Names missing from either table are skipped rather than allowed to throw.
                if (!dr1.Table.Columns.Contains(ColName) || !dr2.Table.Columns.Contains(ColName))
                {
                    continue; //过滤包含列,不包含列的异常将会发生
                }
                //深度复制,引用拷贝
                dr2[ColName] = dr1[ColName] is ICloneable ? ((ICloneable)dr1[ColName]).Clone() : dr1[ColName];
            }
        }

        /// <summary>用对象属性来写DataRow</summary>
        public static void WritePropertiesToDR(this Object obj, DataRow dr)
        {
            // Public properties are matched to columns by their GetFriendlyName result, not by
            // their raw name.
            PropertyInfo[] pis = obj.GetType().GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                //过滤专属属性
                if (pi.Name == "IsInDesignMode") continue;
                // The indexer is skipped because reading it through GetValue without index
                // arguments would throw.
                if (pi.Name == "Item") continue; //索引器
                //属性必须可读并且必须存在于DataSet中
                if (!pi.CanRead || !dr.Table.Columns.Contains(pi.GetFriendlyName())) continue;

                Object propValue = pi.GetValue(obj, null);
                // Value-type columns take the property value directly; reference-type columns get
                // a clone when the value is ICloneable.
                if (dr.Table.Columns[pi.GetFriendlyName()].DataType.IsValueType)
                {
                    dr[pi.GetFriendlyName()] = propValue;
                }
                else
                {
                    dr[pi.GetFriendlyName()] = propValue is ICloneable ? ((ICloneable)propValue).Clone() : propValue; //引用复制
                }
            }
        }

        /// <summary>用DataRow属性来填对象</summary>
        public static void ReadPropertiesFromDR(this Object obj, DataRow dr)
        {
            foreach (DataColumn dc in dr.Table.Columns)
            {
                // GetProperty matches the column name exactly against public properties; columns
                // without a writable property are ignored.
                PropertyInfo? pi = obj.GetType().GetProperty(dc.ColumnName);
                if (pi is null || !pi.CanWrite)
                {
                    //没有该属性
                    continue;
                }
                // The DataRow value goes through ChangeType to the property's type, because
                // reflection SetValue does not convert.
                object oValue = dr[dc].ChangeType(pi.PropertyType);
                // A null conversion result leaves the property at its current value instead of
                // overwriting it.
                if (oValue is null) continue; //转换失败
                pi.SetValue(obj, oValue, null);
            }
        }

        /// <summary>用DataRow的指定字段值来填XmlElement</summary>
        /// <param name="dr">该DataRow</param>
        /// <param name="Columns">DataRow的列筛选列表(填null则不筛选)</param>
        /// <param name="xe">Xml元素Dom</param>
        public static void WriteToXE(this DataRow dr, IList<string>? Columns, XmlElement xe)
        {
            // With no filter list, every column of the row's table becomes an attribute.
            if (Columns == null || Columns.Count == 0)
            {
                Columns = GetColNames(dr.Table);
            }
            foreach (string ColName in Columns)
            {
                // Listed names that are not columns are skipped, so a list shared with another
                // table is harmless.
                if (dr.Table.Columns.Contains(ColName))
                {
                    // Each value is written as a string through ChangeTypeT, and the column name
                    // becomes the attribute name.
                    xe.SetAttribute(ColName, dr[ColName].ChangeTypeT<string>());
                }
            }
        }

        /// <summary>用XmlElement来填该DataRow</summary>
        /// <param name="dr">该DataRow</param>
        /// <param name="Columns">DataRow的列筛选列表(填null则不筛选)</param>
        /// <param name="xe">Xml元素Dom,属性将填充到该DataRow的列中</param>
        public static void ReadFromXE(this DataRow dr, IList<string>? Columns, XmlElement xe)
        {
            // With no filter list, every column of the row's table is looked up as an attribute.
            if (Columns == null || Columns.Count == 0)
            {
                Columns = GetColNames(dr.Table);
            }
            foreach (string ColName in Columns)
            {
                // Only attributes that are present overwrite a column; columns without an
                // attribute keep their current value.
                if (xe.Attributes[ColName] != null)
                {
                    // The attribute text is passed to ChangeType with the column's DataType and
                    // DefaultValue.
                    dr[ColName] = xe.Attributes[ColName]?.Value.ChangeType(dr.Table.Columns[ColName].DataType, dr.Table.Columns[ColName].DefaultValue);
                }
            }
        }

        /// <summary>到Xml字符串</summary>
        public static string ToXmlString(this DataRow dr)
        {
            // The table name becomes the root element name, so it has to be a valid XML name for
            // LoadXml to parse it.
            string strRoot = dr.Table.TableName;
            XmlDocument xd = new XmlDocument();
            xd.LoadXml("<" + strRoot + "/>");
            // Every column is written as an attribute on the single root element, which is
            // returned without an XML declaration.
            WriteToXE(dr, null, xd.DocumentElement!);
            return xd.DocumentElement!.OuterXml;
        }

        #endregion

        #region DataTable

        /// <summary>返回DataTable中所有的列名</summary>
        public static List<string> GetColNames(this DataTable dt)
        {
            // Names are returned in column order.
            List<string> liColName = new List<string>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn dc = dt.Columns[i];
                liColName.Add(dc.ColumnName);
            }
            return liColName;
        }

        /// <summary>返回DataTable中主键列的列名数组</summary>
        public static string[] GetColNamesPrimary(this DataTable dt)
        {
            DataColumn[]? dca = dt.PrimaryKey;
            // For a table with 3 columns and no key, all 3 names come back; with a 1-column key
            // only that name comes back.
            if (dca.Length == 0) //如果无主键则是所有的列作为主键
            {
                dca = new DataColumn[dt.Columns.Count];
                dt.Columns.CopyTo(dca, 0);
            }
            // This line is reached with an empty array only when the table has no columns at all.
            if (dca.Length == 0) return Array.Empty<string>();
            string[] sca = new string[dca.Length];
            for (int i = 0; i < sca.Length; i++)
            {
                sca[i] = dca[i].ColumnName;
            }
            return sca;
        }

        /// <summary>返回DataTable中非主键列的列名数组</summary>
        public static string[]? GetColNamesNonPrimary(this DataTable dt)
        {
            // A table without a primary key has no key columns, so all its columns are listed
            // (GetColNamesPrimary would count them all as key).
            string[] pFields = dt.PrimaryKey.Length == 0 ? [] : GetColNamesPrimary(dt);
            // The array is sized to the column count minus the key count: 5 columns with a
            // 2-column key give 3 slots, filled in column order.
            string[] notPFields = new string[dt.Columns.Count - pFields.Length];
            // Every column is a key column: there is nothing to list.
            if (notPFields.Length == 0)
            {
                return notPFields;
            }
            var i = 0;
            foreach (DataColumn dc in dt.Columns)
            {
                // Key column names come from the same table, so the ordinal string match finds
                // them.
                if (pFields.Contains(dc.ColumnName))
                {
                    continue;
                }
                notPFields[i] = dc.ColumnName;
                i++;
            }
            return notPFields;
        }

        /// <summary>设置多数据表切换信息</summary>
        /// <param name="dt">数据集</param>
        /// <param name="DBCID">数据库配置编号</param>
        /// <param name="DBCName">数据库配置名称</param>
        public static void SetDist(this DataTable dt, int DBCID, string DBCName)
        {
            // A column is added only for a meaningful value: DBCID above zero, or DBCName not
            // blank.
            if (DBCID > 0 && !dt.Columns.Contains("DBCID")) dt.Columns.Add("DBCID", typeof(int));
            // Columns.Add with only a name creates a string column.
            if (!string.IsNullOrWhiteSpace(DBCName) && !dt.Columns.Contains("DBCName")) dt.Columns.Add("DBCName");
            foreach (DataRow dr in dt.Rows)
            {
                // A column that already exists is written even when the new value is not
                // meaningful: with DBCID 0 and an existing DBCID column, every row is set to 0.
                if (dt.Columns.Contains("DBCID")) dr["DBCID"] = DBCID;
                if (dt.Columns.Contains("DBCName")) dr["DBCName"] = DBCName;
            }
        }
        /// <summary>根据数据源结构创建一个DataTableMapping</summary>
        /// <param name="dt"></param>
        public static DataTableMapping CreateDefaultTableMapping(this DataTable dt)
        {
            // The source and data-set names are the same for the table and for each column, giving
            // an identity mapping.
            DataTableMapping dtm = new DataTableMapping();
            dtm.SourceTable = dtm.DataSetTable = dt.TableName;
            foreach (DataColumn dc in dt.Columns)
            {
                dtm.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
            }
            return dtm;
        }

        /// <summary>从DataTable中获取不重复的记录集</summary>
        public static DataTable GetDistinct(this DataTable dv, params string[] Columns)
        {
            // The DataView has no filter or sort, so every row of the table takes part.
            return GetDistinct(new DataView(dv), Columns);
        }
        /// <summary>将DataTable的模式克隆到全是字符串表结构的类型中,一般适用于用于数据库连接不能识别的类型</summary>
        public static DataTable CloneToStringTable(this DataTable dtSrc)
        {
            // Only column names are copied; each new column is a string column, and the new table
            // has no rows, no key and no name.
            DataTable dt = new DataTable();
            foreach (DataColumn dc in dtSrc.Columns)
            {
                dt.Columns.Add(dc.ColumnName);
            }
            return dt;
        }

        /// <summary>将数据表导出为文本文件</summary>
        /// <param name="dt"></param>
        /// <param name="FileName">文件名称</param>
        /// <param name="strColSpliter">列之间的分割符号</param>
        /// <param name="strRowSpliter">行之间的分割符号</param>
        /// <param name="ContainsColName">是否包含列名称</param>
        public static void ExportToText(this DataTable dt, string FileName, string strColSpliter, string strRowSpliter, bool ContainsColName = false)
        {
            // File.AppendText creates the file or appends to its end, so repeated exports add to
            // the same file.
            using (StreamWriter sw = File.AppendText(FileName))
            {
                // The header row uses the same separators as the data rows, with no separator
                // after the last column.
                if (ContainsColName)
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        DataColumn dc = dt.Columns[i];
                        sw.Write(dc.ColumnName);
                        if (i < dt.Columns.Count - 1)
                        {
                            sw.Write(strColSpliter);
                        }
                    }
                    sw.Write(strRowSpliter);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    for (int j = 0; j < dr.ItemArray.Length; j++)
                    {
                        object obj = dr.ItemArray[j];
                        // Values are written through their ToString form, so a DBNull value
                        // becomes an empty field.
                        sw.Write(obj);
                        if (j < dr.ItemArray.Length - 1)
                        {
                            sw.Write(strColSpliter);
                        }
                    }
                    sw.Write(strRowSpliter);
                }
                // The using block would also dispose the writer; Flush and Close make the write
                // explicit before the block ends.
                sw.Flush();
                sw.Close();
            }
        }
        /// <summary>DataTable数据集化</summary>
        public static ObservableCollection<dynamic> ToDynamicObservableCollection(this DataTable dt)
        {
            // Each row becomes its own ExpandoObject keyed by column name.
            ObservableCollection<dynamic> dyList = new ObservableCollection<dynamic>();
            foreach (DataRow dr in dt.Rows)
            {
                IDictionary<string, object?>? bag = new ExpandoObject();
                foreach (DataColumn dc in dt.Columns)
                {
                    // DBNull is stored as DBNull, not converted to null.
                    bag.Add(dc.ColumnName, dr[dc]);
                }
                dyList.Add(bag);
            }
            return dyList;
        }
        /// <summary>DataTable数据集化</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this DataTable dt)
            where T : class, new()
        {
            ObservableCollection<T> oList = new ObservableCollection<T>();
            foreach (DataRow dr in dt.Rows)
            {
                // The properties are read from each new instance, so they are looked up again for
                // every row.
                T ot = new T();
                PropertyInfo[] pis = ot.GetType().GetProperties();
                foreach (PropertyInfo pi in pis)
                {
                    string propName = pi.Name;
                    if (!dt.Columns.Contains(propName)) continue;
                    if (!pi.CanWrite) continue;
                    // Reflection does no type conversion, so the column's stored type must be
                    // assignable to the property type.
                    object value = dr[propName];
                    // DBNull leaves the property at the value set by T's constructor.
                    if (value != DBNull.Value) pi.SetValue(ot, value, null);
                }
                oList.Add(ot);
            }
            return oList;
        }
        /// <summary>合并ObservableCollection</summary>
        /// <param name="dt">目标表</param>
        /// <param name="ob">要合并的列表</param>
        public static void MergeObservableCollection<T>(this DataTable dt, ObservableCollection<T> ob)
        {
            // Key names are read once; for a table without a key they list every column, and they
            // go unused because Find is skipped.
            string[] PKs = dt.GetColNamesPrimary();
            foreach (T item in ob)
            {
                DataRow? dr = null;
                // GetColNamesPrimary lists every column for a table without a key, and Rows.Find
                // needs a real key, so such a table only gets new rows.
                if (dt.PrimaryKey.Length > 0)
                {
                    // The key values are read from the item's properties with the same names as
                    // the key columns, in key order, which is the order Find expects.
                    dr = dt.Rows.Find(item.GetPropertyValues(PKs));
                }
                if (dr == null) dr = dt.NewRow();
                foreach (DataColumn dc in dt.Columns)
                {
                    // Every column is set from the property of the same name; a null item or a
                    // null property value becomes DBNull.
                    dr[dc] = item?.GetPropertyValue(dc.ColumnName) ?? DBNull.Value;
                }
                // Only a new row is added; a found row is already in the table.
                if (dr.RowState == DataRowState.Detached) dt.Rows.Add(dr);
            }
        }

        /// <summary>将两个DataTable中的所有列整合返回</summary>
        /// <param name="dt1"></param>
        /// <param name="dt2"></param>
        public static DataTable MergeBoth(this DataTable dt1, DataTable dt2)
        {
            // When only one table is given, that same instance is returned, not a copy.
            if (dt1 == null && dt2 == null) return new DataTable();
            if (dt1 == null) return dt2;
            if (dt2 == null) return dt1;
            // The result keeps dt1's name and starts with dt1's columns and types.
            DataTable ret = new DataTable(dt1.TableName);
            foreach (DataColumn dc1 in dt1.Columns)
            {
                ret.Columns.Add(dc1.ColumnName, dc1.DataType);
            }
            foreach (DataColumn dc2 in dt2.Columns)
            {
                // Columns with the same name are merged into one, and the type is widened rather
                // than duplicated.
                if (ret.Columns.Contains(dc2.ColumnName))
                {
                    //对固定长度字段取大的
                    bool idv1 = ret.Columns[dc2.ColumnName].DataType.IsValueType;
                    // A reference type already in ret wins; a value type there is replaced by
                    // dt2's reference type.
                    if (!idv1) continue; //总是保留ret的类型
                    bool idv2 = dc2.DataType.IsValueType;
                    if (!idv2)
                    {
                        ret.Columns[dc2.ColumnName].DataType = dc2.DataType;
                        continue;
                    }
                    // DateTime is counted as 8 bytes instead of going through Marshal.SizeOf;
                    // other value types use their marshaled size.
                    int sSrc = ret.Columns[dc2.ColumnName].DataType == typeof(DateTime) ? 8 : Marshal.SizeOf(ret.Columns[dc2.ColumnName].DataType);
                    int sDst = dc2.DataType == typeof(DateTime) ? 8 : Marshal.SizeOf(dc2.DataType);
                    // For int (4) in ret and long (8) in dt2 the column becomes long; for equal
                    // sizes such as long and double, ret's type stays.
                    if (sSrc < sDst)
                    {
                        ret.Columns[dc2.ColumnName].DataType = dc2.DataType;
                    }
                }
                else
                {
                    ret.Columns.Add(dc2.ColumnName, dc2.DataType);
                }
            }
            // Column types are settled before any row is added, because a DataColumn's DataType
            // cannot be changed once its table holds data.
            foreach (DataRow dr1 in dt1.Rows)
            {
                // Rows are stacked rather than joined: dt1's rows come first and then dt2's, and
                // columns a source table lacks stay empty in its rows.
                DataRow drt = ret.NewRow();
                foreach (DataColumn dc1 in dt1.Columns)
                {
                    DataColumn dcRet = ret.Columns[dc1.ColumnName];
                    // Each value is converted to the merged column type, with DBNull passed to
                    // ChangeType as the second argument.
                    drt[dc1.ColumnName] = dr1[dc1].ChangeType(dcRet.DataType, DBNull.Value);
                }
                ret.Rows.Add(drt);
            }
            foreach (DataRow dr2 in dt2.Rows)
            {
                DataRow drt = ret.NewRow();
                foreach (DataColumn dc2 in dt2.Columns)
                {
                    DataColumn dcRet = ret.Columns[dc2.ColumnName];
                    drt[dc2.ColumnName] = dr2[dc2].ChangeType(dcRet.DataType, DBNull.Value);
                }
                ret.Rows.Add(drt);
            }
            return ret;
        }

        /// <summary>是否包含某一行数据</summary>
        /// <param name="dt"></param>
        /// <param name="dr"></param>
        /// <param name="drFind">配对的行</param>
        /// <param name="CompareAutoID">是否比较自动编号字段</param>
        /// <returns></returns>
        public static bool ContainsRow(this DataTable dt, DataRow dr, out DataRow? drFind, bool CompareAutoID = false)
        {
            // The scan is linear and stops at the first row that EqualsTo matches, so later
            // duplicates are not reported.
            drFind = null;
            foreach (DataRow drLocal in dt.Rows)
            {
                // CompareAutoID is passed on as EqualsTo's ContainsAutoID.
                if (!drLocal.EqualsTo(dr, CompareAutoID)) continue;
                drFind = drLocal;
                return true;
            }
            return false;
        }

        /// <summary>获取树形结构的根行(父字段不是空并且找不到父记录的记录行被认为是Root行)</summary>
        /// <param name="dt">该树形结构</param>
        /// <param name="Key">该树形结构的关键字</param>
        /// <param name="Parent">该树形结构的父关键字</param>
        /// <returns></returns>
        public static List<DataRow> GetRootRows(this DataTable dt, string Key, string Parent)
        {
            // Each row runs its own Select over the whole table, so the cost grows with the square
            // of the row count.
            List<DataRow> liTreeRoot = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                //ID为null的设定为Root
                if (dr[Parent].LikeDBNull()) { liTreeRoot.Add(dr); continue; }
                //如果父行已经不存在于(比如条件筛选掉了)该树,也应将该行设定为树根结点
                // A string key is quoted without the N prefix, which DataTable.Select does not take.
                string strParentID = dr[Parent] is string sp ? sp.ConvertToSqlON(DbType.AnsiString) : Ext_DB.ConvertToSqlON(dr[Parent]);
                // A filter such as "ID = 5" finds the parent row; a row whose parent value points
                // at itself finds itself and so is not a root.
                DataRow[] dal = dt.Select(Key + " = " + strParentID);
                if (dal.Length == 0) liTreeRoot.Add(dr);
            }
            return liTreeRoot;
        }
        /// <summary>将带父字段的DataTable的结构递归构造到XML节点中</summary>
        /// <param name="dt">数据表</param>
        /// <param name="Columns">DataTable中要转换为属性的列(不筛选请输入null)</param>
        /// <param name="Key">树的关键字</param>
        /// <param name="Parent">树的父关键字</param>
        /// <param name="xnVRoot">结点xn的父结点(如果xn不为空则要求xn不同时为空)</param>
        /// <param name="tag">标签名,默认为ST(行)</param>
        /// <param name="RootsFilter">Root行的筛选</param>
        public static void WriteToTreeXE(this DataTable dt, IList<string>? Columns, string Key, string Parent, XmlElement xnVRoot, string? tag = null, string? RootsFilter = null)
        {
            // The column list is resolved once here and passed down, so recursive calls never
            // rebuild it.
            if (Columns == null || Columns.Count == 0)
            {
                Columns = GetColNames(dt);
            }
            // New elements are created from the parent element's own document, since a node made
            // by another XmlDocument cannot be appended.
            XmlDocument xd = xnVRoot.OwnerDocument!;
            // A blank tag falls back to the table name, and the resolved tag is passed down so
            // every level uses the same element name.
            tag = string.IsNullOrWhiteSpace(tag) ? dt.TableName : tag;
            // At the top level the roots come from GetRootRows unless a filter is given; in
            // recursive calls the filter selects the children of one row.
            var drRoots = string.IsNullOrWhiteSpace(RootsFilter) ? GetRootRows(dt, Key, Parent).ToArray() : dt.Select(RootsFilter);
            // Recursion ends at a row with no children, because its child filter selects nothing.
            if (drRoots.Length == 0) return;
            foreach (DataRow dr in drRoots)
            {
                XmlElement xn = xd.CreateElement(tag); //xd是XMLDocument需要做这一步是因为不同的Dom间不可相互加结点
                xnVRoot.AppendChild(xn);
                // The row's attributes are written before its children are appended, so each
                // element carries its own data and nests its children inside it.
                dr.WriteToXE(Columns, xn);
                // The child filter is built by joining the parent column name with the key value,
                // quoted when it is a string.
                dt.WriteToTreeXE(Columns, Key, Parent, xn, tag, Parent + " = " + (dr[Key] is string sk ? sk.ConvertToSqlON(DbType.AnsiString) : dr[Key]));
            }
        }

        /// <summary>将带父字段的XML节点递归构造到DataTable中</summary>
        /// <param name="dt">数据表</param>
        /// <param name="Columns">DataTable中要转换为属性的列(不筛选请输入null)</param>
        /// <param name="Key">树的关键字</param>
        /// <param name="Parent">树的父关键字</param>
        /// <param name="xeVRoot">结点xn的父结点(如果xn不为空则要求xn不同时为空)</param>
        public static void ReadFromTreeXE(this DataTable dt, IList<string>? Columns, string Key, string Parent, XmlElement xeVRoot)
        {
            // The column list is resolved once and passed down the recursion.
            if (Columns == null || Columns.Count == 0)
            {
                Columns = GetColNames(dt);
            }
            // Comments and text between the elements are skipped.
            foreach (XmlElement xn in xeVRoot.ChildNodes.OfType<XmlElement>())
            {
                if (xn == null) continue;
                // Each element becomes a row and is added before its children, so every parent row
                // comes before its descendants in Rows.
                DataRow drNew = dt.NewRow();
                drNew.ReadFromXE(Columns, xn);
                dt.Rows.Add(drNew);
                // Nesting is walked depth first; parent links come only from the attributes each
                // element carries, since the recursion stores nothing itself.
                dt.ReadFromTreeXE(Columns, Key, Parent, xn);
            }
        }

        #endregion

        #region DataSet

        /// <summary>创建数据集的默认表映射</summary>
        /// <param name="ds">数据集</param>
        public static DataTableMappingCollection CreateDefaultMapping(this DataSet ds)
        {
            // Each table gets one identity mapping, and each of its columns is mapped to the same
            // name.
            DataTableMappingCollection dtmc = new DataTableMappingCollection();
            foreach (DataTable dt in ds.Tables)
            {
                //每个表映射一次
                DataTableMapping dtm = dtmc.Add(dt.TableName, dt.TableName);
                //每列映射一次
                foreach (DataColumn dc in dt.Columns)
                {
                    dtm.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                }
            }
            return dtmc;
        }

        /// <summary>设置表中行数不多于Maxrow,多于Row的记录将分派到相同结构的新表中</summary>
        /// <param name="ds">该Ds</param>
        /// <param name="Maxrow">最大行数</param>
        public static void BuildupTabelForMaxrow(this DataSet ds, int Maxrow)
        {
            //遍历表
            int n_dt = ds.Tables.Count;
            // The table count is read before the loop, so the tables added here are not split
            // again.
            for (int i = 0; i < n_dt; i++)
            {
                DataTable dt = ds.Tables[i];
                var j = 0;
                // With 250 rows and Maxrow 100, the original keeps rows 0 to 99, "-1" receives
                // rows 100 to 199 and "-2" rows 200 to 249, in their original order.
                while (dt.Rows.Count > Maxrow)
                {
                    DataTable dtNew = dt.Clone();
                    dtNew.TableName = dt.TableName + "-" + ++j;
                    ds.Tables.Add(dtNew);
                    // Rows are always taken from index Maxrow and removed, so the rows after it
                    // shift down and the next one moves into that index.
                    for (int r = 0; r < Maxrow && dt.Rows.Count > Maxrow; r++)
                    { dtNew.Rows.Add(dt.Rows[Maxrow].ItemArray); dt.Rows.RemoveAt(Maxrow); }
                }
            }
        }

        /// <summary>将数据集中的所有表导出为文本文件</summary>
        /// <param name="ds"></param>
        /// <param name="FileName">文件名称</param>
        /// <param name="strColSpliter">列之间的分割符号</param>
        /// <param name="strRowSpliter">行之间的分割符号</param>
        /// <param name="ContainsColName">是否包含列名称</param>
        public static void ExportToText(this DataSet ds, string FileName, string strColSpliter, string strRowSpliter, bool ContainsColName)
        {
            // Every table is appended to the same file one after another, each with its own header
            // when ContainsColName is true.
            foreach (DataTable dt in ds.Tables)
            {
                dt.ExportToText(FileName, strColSpliter, strRowSpliter, ContainsColName);
            }
        }

        /// <summary>将两个DataSet中的数据集整合到一起(两方都有的DataTable,合并的时候将整合两方的列(即使重名),若同名将采用第一方的列类型)</summary>
        /// <param name="ds1">数据集1</param>
        /// <param name="ds2">数据集2</param>
        public static DataSet MergeBoth(this DataSet ds1, DataSet ds2)
        {
            DataSet ret = new DataSet(ds1.DataSetName);
            foreach (DataTable dt1 in ds1.Tables)
            {
                // Tables present in both sets are merged by DataTable.MergeBoth; others are
                // copied, because a DataTable can belong to only one DataSet.
                ret.Tables.Add(ds2.Tables.Contains(dt1.TableName) ? dt1.MergeBoth(ds2.Tables[dt1.TableName]) : dt1.Copy());
            }
            foreach (DataTable dt2 in ds2.Tables)
            {
                // Tables only in ds2 are added after all of ds1's tables, as copies.
                if (!ds1.Tables.Contains(dt2.TableName))
                {
                    ret.Tables.Add(dt2.Copy());
                }
            }
            return ret;
        }

        #endregion

        #region DataView

        /// <summary>返回DataView中所有的列名</summary>
        public static List<string> GetColNames(this DataView dv)
        {
            // Delegates to the underlying table, so the view's filter and sort have no effect.
            return dv.Table.GetColNames();
        }

        /// <summary>返回DataView中主键列的列名数组</summary>
        public static string[] GetColNamesPrimary(this DataView dv)
        {
            return dv.Table.GetColNamesPrimary();
        }

        /// <summary>返回DataView中非主键列的列名数组</summary>
        public static string[]? GetColNamesNonPrimary(this DataView dv)
        {
            return dv.Table.GetColNamesNonPrimary();
        }

        /// <summary>设置多数据表切换信息</summary>
        /// <param name="dv">视图</param>
        /// <param name="DBCID">数据库配置编号</param>
        /// <param name="DBCName">数据库配置名称</param>
        public static void SetDist(this DataView dv, int DBCID, string DBCName)
        {
            // Columns are added to the underlying table, so they appear in every row, not only in
            // the rows the view shows.
            if (DBCID > 0 && !dv.Table.Columns.Contains("DBCID")) dv.Table.Columns.Add("DBCID", typeof(int));
            if (!string.IsNullOrWhiteSpace(DBCName) && !dv.Table.Columns.Contains("DBCName")) dv.Table.Columns.Add("DBCName");
            // Only rows visible through the view get values; rows outside its filter keep DBNull
            // in newly added columns.
            foreach (DataRowView drv in dv)
            {
                if (dv.Table.Columns.Contains("DBCID")) drv["DBCID"] = DBCID;
                if (dv.Table.Columns.Contains("DBCName")) drv["DBCName"] = DBCName;
            }
        }

        /// <summary>从视图中获取不重复的记录集</summary>
        public static DataTable GetDistinct(this DataView dv, params string[] Columns)
        {
            //重载2的统一实现
            return dv.ToTable(true, Columns);
        }

        /// <summary>将DataTable的模式克隆到全是字符串表结构的类型中,一般适用于用于数据库连接不能识别的类型</summary>
        public static DataTable CloneToStringTable(this DataView dv)
        {
            // The view's filter is ignored; only the underlying table's schema is copied.
            return dv.Table.CloneToStringTable();
        }

        /// <summary>将数据表导出为文本文件</summary>
        /// <param name="dv"></param>
        /// <param name="FileName">文件名称</param>
        /// <param name="strColSpliter">列之间的分割符号</param>
        /// <param name="strRowSpliter">行之间的分割符号</param>
        /// <param name="ContainsColName">是否包含列名称</param>
        public static void ExportToText(this DataView dv, string FileName, string strColSpliter, string strRowSpliter, bool ContainsColName = false)
        {
            // Same output format as the DataTable overload, but rows follow the view's filter and
            // sort; the header still lists every table column.
            using (StreamWriter sw = File.AppendText(FileName))
            {
                if (ContainsColName)
                {
                    for (int i = 0; i < dv.Table.Columns.Count; i++)
                    {
                        DataColumn dc = dv.Table.Columns[i];
                        sw.Write(dc.ColumnName);
                        if (i < dv.Table.Columns.Count - 1)
                        {
                            sw.Write(strColSpliter);
                        }
                    }
                    sw.Write(strRowSpliter);
                }
                foreach (DataRowView dr in dv)
                {
                    for (int j = 0; j < dr.Row.ItemArray.Length; j++)
                    {
                        object obj = dr.Row.ItemArray[j];
                        sw.Write(obj);
                        if (j < dr.Row.ItemArray.Length - 1)
                        {
                            sw.Write(strColSpliter);
                        }
                    }
                    sw.Write(strRowSpliter);
                }
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>DataView的集合化</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this DataView dv)
            where T : class, new()
        {
            ObservableCollection<T> oList = new ObservableCollection<T>();
            // Rows are read in view order and only those passing the view's filter are used;
            // values go through DataRowView, otherwise as in the DataTable version.
            foreach (DataRowView drv in dv)
            {
                T ot = new T();
                PropertyInfo[] pis = ot.GetType().GetProperties();
                foreach (PropertyInfo pi in pis)
                {
                    string propName = pi.Name;
                    if (!dv.Table.Columns.Contains(propName)) continue;
                    if (!pi.CanWrite) continue;
                    object value = drv[propName];
                    if (value != DBNull.Value) pi.SetValue(ot, value, null);
                }
                oList.Add(ot);
            }
            return oList;
        }

        /// <summary>返回视图中所有满足指定条件的行(当前视图的过滤条件也将自动叠加)</summary>
        /// <param name="dv"></param>
        /// <param name="RowFilter">要适用的条件过滤表达式,格式见DataView.RowFilter</param>
        /// <returns></returns>
        public static IList<DataRowView> FindRows(this DataView dv, string RowFilter)
        {
            // With a view filter of "Age > 18" and a new filter of "Name = 'A'", the combined
            // filter is "(Age > 18) AND (Name = 'A')".
            if (!string.IsNullOrWhiteSpace(dv.RowFilter))
            {
                RowFilter = $"({dv.RowFilter}) AND ({RowFilter})"; //原视图的过滤条件叠加新过滤条件(既需要满足原视图的过滤条件同时要满足新条件)
            }
            // The new view keeps only the combined filter; the original view's Sort and
            // RowStateFilter are not carried over, so the default row states and order apply.
            DataView dvNew = new DataView(dv.Table)
            {
                RowFilter = RowFilter
            };
            // The rows are copied into a list so the result can be indexed and counted directly.
            List<DataRowView> dataRowViews = new List<DataRowView>(dvNew.Count);
            dataRowViews.AddRange(dvNew.Cast<DataRowView>());
            return dataRowViews;
        }

        #endregion
    }
}
