using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text;
using System.Collections.Specialized;

namespace Gardavia.Extension
{
    
    /// <summary>
    /// NameValueCollection 扩展方法
    /// </summary>
    public static class Ext_NameValueCollection
    {
        /// <summary>
        /// NameValueCollection 数据转动态类型
        /// </summary>
        public static dynamic ToDynamic(this NameValueCollection me, bool ApplyTrim = false, bool EraseSqlInjection = false)
        {
            IDictionary<string, object> re = new ExpandoObject();
            foreach (var key in me.Keys)
            {
                // A null key, which NameValueCollection allows, or a whitespace key is skipped.
                if (string.IsNullOrWhiteSpace(key as string)) continue;
                // For a key with several values, the indexer returns them joined by commas.
                var val = me[key as string];
                if (ApplyTrim) val = val?.Trim();
                if (EraseSqlInjection) val = val?.EraseSqlInjection();
                // Two keys that differ only by surrounding spaces become equal after Trim, and Add
                // then throws ArgumentException.
                re.Add(((string)key).Trim(), val);
            }

            return re;
        }

        /// <summary>
        /// NameValueCollection 数据转Post格式内容
        /// </summary>
        public static byte[] ToPostContent(this NameValueCollection me, bool ApplyTrim = false, bool EraseSqlInjection = false, Encoding encoding = null, Func<string, Encoding, string> encodeQuery = null)
        {
            if (encoding == null) encoding = Encoding.UTF8;
            var sb = new StringBuilder();
            foreach (var key in me.Keys)
            {
                if (string.IsNullOrWhiteSpace(key as string)) continue;
                // The separator is written only between pairs, so skipped keys never leave a stray
                // '&'.
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                var val = me[key as string];
                if (ApplyTrim) val = val?.Trim();
                if (EraseSqlInjection) val = val?.EraseSqlInjection();
                sb.Append(UrlEncode(((string)key).Trim(), encoding, encodeQuery))
                    .Append('=')
                    .Append(UrlEncode(val, encoding, encodeQuery));
            }

            return encoding.GetBytes(sb.ToString());
        }

        private static string UrlEncode(string data, Encoding encoding =null, Func<string, Encoding, string> encodeQuery = null)
        {
            if (encoding == null) encoding = Encoding.UTF8;
            if (encodeQuery == null) encodeQuery = Microsoft.Security.Application.Encoder.UrlEncode;
            // A null result from the encoder becomes an empty string.
            return encodeQuery(data, encoding) ?? string.Empty;
        }
    }
}
