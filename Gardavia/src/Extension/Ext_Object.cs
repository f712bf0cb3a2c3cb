using System;
using System.Reflection;
using System.Collections;
using System.Data;
#if !UNITY && NET6_0_OR_GREATER || NET7_0_OR_GREATER || NET8_0_OR_GREATER || NET9_0_OR_GREATER
using System.Diagnostics.CodeAnalysis;
#endif
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;

namespace Gardavia.Extension
{
    public static class Ext_Object
    {
        /// <summary>
        /// nullable类型的数据，类型转换和object为null时会无效化 因为根本没有被赋值
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static (object OriginValue, Type OriginType) GetOriginValueInNullable(this object me)
        {
            // A Nullable<T> boxes as its T value, or as null when it has no value.
            var type = me?.GetType();
            var underlyingType = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
            return underlyingType == null ? (null, null) : (me, underlyingType);
        }

        /// <summary>
        /// object == DBNull || null || ""
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
#if !UNITY && NET6_0_OR_GREATER || NET7_0_OR_GREATER || NET8_0_OR_GREATER || NET9_0_OR_GREATER
        [MemberNotNullWhen(false)]
#endif
        public static bool LikeDBNull(this object me)
        {
            if (me == null || me == DBNull.Value || Convert.IsDBNull(me)) return true;
            return me as string == string.Empty;
        }

        /// <summary>
        /// object == DBNull || null
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
#if !UNITY && NET6_0_OR_GREATER || NET7_0_OR_GREATER || NET8_0_OR_GREATER || NET9_0_OR_GREATER
        [MemberNotNullWhen(false)]
#endif
        public static bool IsNull(this object me)
        {
            return me == null || me == DBNull.Value || Convert.IsDBNull(me);
        }

        /// <summary>
        /// 为Cast扩展方法专用，object为null 或可用t强转 或 t不是值类型或字符串，便返回null
        /// </summary>
        /// <param name="me"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static bool IsNull_Cast(this object me, Type t)
        {
            if (me.IsNull()) return true;
            if (!t.IsPrimitive) return false;
            if (me.GetType().IsPrimitive) return false;
            if (string.IsNullOrWhiteSpace(me as string)) return true;
            return false;
        }

        /// <summary>
        /// object == DBNull || null || "" || 空数组 || false
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
#if !UNITY && NET6_0_OR_GREATER || NET7_0_OR_GREATER || NET8_0_OR_GREATER || NET9_0_OR_GREATER
        [MemberNotNullWhen(true)]
#endif
        public static bool HasMean(this object me)
        {
            if (me == null || me == DBNull.Value || Convert.IsDBNull(me)) return false;
            if (me is Array arr) return arr.LongLength > 0;
            if (me as string == string.Empty) return false;
            if (me is bool boolData) return boolData;
            return true;
        }

        /// <summary>
        /// 设置对象的属性的值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="p">属性名</param>
        /// <param name="v">值</param>
        public static void SetPropertyValue(this object obj, string p, object v)
        {
            var pi = obj.GetType().GetProperty(p);
            if (pi != null && pi.CanWrite)
            {
                pi.SetValue(obj, v, null);
            }
        }

        /// <summary>
        /// 获得对象的属性的值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="p">属性名</param>
        public static object? GetPropertyValue(this object obj, string p)
        {
            var pi = obj.GetType().GetProperty(p);
            if (pi != null && pi.CanRead)
            {
                return pi.GetValue(obj, null);
            }
            return null;
        }

        /// <summary>
        /// 获得对象的属性的值
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="ps">属性名</param>
        public static object[] GetPropertyValues(this object obj, IList<string> ps)
        {
            object[] res = new object[ps.Count];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = obj != null ? GetPropertyValue(obj, ps[i]) : null;
            }
            return res;
        }

        /// <summary>
        /// 获得对象的属性的值
        /// </summary>
        /// <param name="ApplyTrim">字符串类型是否要trim去除首尾空格</param>
        /// <param name="EraseSqlInjection">字符串类型的时候要不要进行防SQL注入</param>
        /// <param name="me"></param>
        public static IDictionary<string, object>? ToDic(this object me, bool ApplyTrim = false, bool EraseSqlInjection = false)
        {
            if (me == null) return null;
            var dic = new Dictionary<string, object>();
            var meType = me.GetType();
            // Indexers need arguments to be read, so they are left out.
            var pis = meType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty).Where(x => x.GetIndexParameters().Length == 0);
            foreach (var pi in pis)
            {
                var value = pi.GetValue(me);
                //value type (also a number or date held by an object property)
                if (pi.PropertyType.IsValueType || value is ValueType)
                {
                    dic.Add(pi.Name, value);
                    continue;
                }
                //reference type
                if (value is string strValue)
                {
                    if (ApplyTrim) strValue = strValue.Trim();
                    if (EraseSqlInjection) strValue = Ext_DB.EraseSqlInjection(strValue, false, false);
                    dic.Add(pi.Name, strValue);
                    continue;
                }
                dic.Add(pi.Name, ToDynamic(value, ApplyTrim, EraseSqlInjection));
            }

            var fis = meType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField);
            foreach (var fi in fis)
            {
                var value = fi.GetValue(me);
                //value type (also a number or date held by an object field)
                if (fi.FieldType.IsValueType || value is ValueType)
                {
                    dic.Add(fi.Name, value);
                    continue;
                }
                //reference type
                if (value is string strValue)
                {
                    if (ApplyTrim) strValue = strValue.Trim();
                    if (EraseSqlInjection) strValue = Ext_DB.EraseSqlInjection(strValue, false, false);
                    dic.Add(fi.Name, strValue);
                    continue;
                }
                dic.Add(fi.Name, ToDynamic(value, ApplyTrim, EraseSqlInjection));
            }
            return dic;
        }

        public static void FromDic(this object me, IDictionary<string, object> dic)
        {
            var meType = me.GetType();

            var pis = meType.
            GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty)
            .Where(x => x.CanWrite && dic.ContainsKey(x.Name)).ToList();
            foreach (var pi in pis)
            {
                if (dic[pi.Name] is IDictionary<string, object> childDic)
                {
                    var childValue = pi.GetValue(me);
                    if (childValue == null)
                    {
                        try
                        {
                            childValue = Activator.CreateInstance(pi.PropertyType);
                            pi.SetValue(me, childValue);
                        }
                        catch
                        {
                        }
                    }
                    if (childValue == null) continue;

                    childValue.FromDic(childDic);
                }
                else
                {
                    var value = dic[pi.Name].ChangeType(pi.PropertyType);
                    pi.SetValue(me, value);
                }
            }

            var fis =
            meType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetField)
            .Where(x => dic.ContainsKey(x.Name)).ToList();
            foreach (var fi in fis)
            {
                if (dic[fi.Name] is IDictionary<string, object> childDic)
                {
                    var childValue = fi.GetValue(me);
                    if (childValue == null)
                    {
                        try
                        {
                            childValue = Activator.CreateInstance(fi.FieldType);
                            fi.SetValue(me, childValue);
                        }
                        catch
                        {
                        }
                    }
                    if (childValue == null) continue;

                    childValue.FromDic(childDic);
                }
                else
                {
                    var value = dic[fi.Name].ChangeType(fi.FieldType);
                    fi.SetValue(me, value);
                }
            }
        }

        /// <summary>
        /// The objects being converted on this thread, from the outermost down; a reference back to
        /// one of them is given as null, so a cycle ends there.
        /// </summary>
        [ThreadStatic]
        private static HashSet<object>? ToDynamic_Path_m;

        public static dynamic? ToDynamic(this object me, bool ApplyTrim = false, bool EraseSqlInjection = false)
        {
            if (me == null) return null;
            var path = ToDynamic_Path_m ??= new(ReferenceEqualityComparer.Instance);
            if (!path.Add(me)) return null;
            try
            {
                IDictionary<string, object> dic = new ExpandoObject();
                var meType = me.GetType();
                // Indexers need arguments to be read, so they are left out.
                var pis = meType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty).Where(x => x.GetIndexParameters().Length == 0);
                foreach (var pi in pis)
                {
                    var value = pi.GetValue(me);
                    //value type (also a number or date held by an object property)
                    if (pi.PropertyType.IsValueType || value is ValueType)
                    {
                        dic.Add(pi.Name, value);
                        continue;
                    }
                    //reference type
                    if (value is string strValue)
                    {
                        if (ApplyTrim) strValue = strValue.Trim();
                        if (EraseSqlInjection) strValue = Ext_DB.EraseSqlInjection(strValue, false, false);
                        dic.Add(pi.Name, strValue);
                        continue;
                    }
                    dic.Add(pi.Name, value.ToDynamic(ApplyTrim, EraseSqlInjection));
                }

                var fis = meType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField);
                foreach (var fi in fis)
                {
                    var value = fi.GetValue(me);
                    //value type (also a number or date held by an object field)
                    if (fi.FieldType.IsValueType || value is ValueType)
                    {
                        dic.Add(fi.Name, value);
                        continue;
                    }
                    //reference type
                    if (value is string strValue)
                    {
                        if (ApplyTrim) strValue = strValue.Trim();
                        if (EraseSqlInjection) strValue = Ext_DB.EraseSqlInjection(strValue, false, false);
                        dic.Add(fi.Name, strValue);
                        continue;
                    }
                    dic.Add(fi.Name, value.ToDynamic(ApplyTrim, EraseSqlInjection));
                }
                return dic;
            }
            finally
            {
                path.Remove(me);
            }
        }
        public static void FromDynamic(this object me, ExpandoObject dic) => me.FromDic(dic);

        public static string ToString_Fast(this object obj, string failedString = "null")
        {
            if (failedString == null) failedString = "null";
            if (obj == null) return string.Empty;
            var objType = obj.GetType();
            try
            {
                if (objType.IsEnum)
                {
                    return Ext_Enum.GetName(obj as Enum);
                }
                if (obj is DateTime dt) return dt.ToString("yyyy-MM-dd HH:mm:ss");
                return obj.ToString();
            }
            catch
            {
                return failedString;
            }
        }
    }
}
