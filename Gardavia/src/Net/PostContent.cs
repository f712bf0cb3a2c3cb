/*
 * Builds an HTTP request body with a form-urlencoded content type from a raw string, from
 * key-value pairs, or from a query string. The pair and query-string constructors first reduce
 * their input to one "key=value&key=value" string through BuildContent. They then chain to the
 * string constructor, which turns that string into bytes through GetContentByteArray before
 * ByteArrayContent receives them. When no encoding is given, UTF-8 is used.
 */
using System.Text;

namespace Gardavia.Net;

/// <summary>
/// 表示http请求体content（以字节为单位的内容）
/// </summary>
public class PostContent : System.Net.Http.ByteArrayContent
{
    /// <summary>
    /// 初始化 Post方式数据实例
    /// </summary>
    /// <param name="content">内容</param>
    /// <param name="encoding">编码</param>
    public PostContent(string content, Encoding? encoding = null) : base(GetContentByteArray(content, encoding))
    {
        // Every constructor ends here because the other two chain to this one, so each instance
        // carries this content type.
        this.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
    }
    /// <summary>
    /// 初始化 Post方式数据实例
    /// </summary>
    /// <param name="ps">要转换的查询参数,需要自己先进行Uri.EscapeDataString转义</param>
    /// <param name="encoding">编码</param>
    /// <param name="encodeFunc">编码方式，为空时，使用encoding</param>
    public PostContent(ICollection<KeyValuePair<string, string>> ps, Encoding? encoding = null, Func<string, Encoding?, string> encodeFunc = null) : this(BuildContent(ps, encoding, encodeFunc), encoding)
    {
    }
    /// <summary>
    /// 初始化 Post方式数据实例
    /// </summary>
    /// <param name="queryString">要转换的查询参数,需要自己先进行Uri.EscapeDataString转义</param>
    /// <param name="separator">键值对分分隔符</param>
    /// <param name="assignment">赋值分隔符</param>
    /// <param name="encoding">编码</param>
    /// <param name="encodeFunc">编码方式，为空时，使用encoding</param>
    public PostContent(string queryString, ICollection<string> separator = null, string assignment = null, Encoding? encoding = null, Func<string, Encoding?, string> encodeFunc = null) : this(BuildContent(queryString, separator, assignment, encoding, encodeFunc), encoding)
    {
    }

    /// <summary>
    /// 将content转换为指定编码的字节数组
    /// </summary>
    /// <param name="content"></param>
    /// <param name="encoding">编码</param>
    /// <returns></returns>
    private static byte[] GetContentByteArray(string content, Encoding? encoding = null)
    {
        encoding ??= Encoding.UTF8;
        log4netHelper.WriteLog(log4net.Core.Level.Trace, $"{nameof(PostContent)}:{encoding.EncodingName}{Environment.NewLine}{content}");
        // Null or whitespace-only content becomes an empty body, so "  " gives zero bytes; the
        // text is logged at Trace level before it is encoded.
        return encoding.GetBytes(string.IsNullOrWhiteSpace(content) ? string.Empty : content);
    }
    /// <summary>
    /// 用键值对构建Post内容
    /// </summary>
    /// <param name="ps">要转换的查询参数,需要自己先进行Uri.EscapeDataString转义</param>
    /// <param name="encoding">编码</param>
    /// <param name="encodeFunc">编码方式，为空时，使用encoding</param>
    /// <returns></returns>
    private static string BuildContent(ICollection<KeyValuePair<string, string>> ps, Encoding? encoding = null, Func<string, Encoding?, string> encodeFunc = null)
    {
        encoding ??= Encoding.UTF8;
        // The default encodeFunc returns the text unchanged, so without one the keys and values
        // must already be escaped.
        encodeFunc ??= (str, enc) => str;
        // A null collection gives an empty string, which GetContentByteArray turns into an empty
        // body.
        if (ps == null) return string.Empty;
        StringBuilder sb = new();
        foreach (KeyValuePair<string, string> kvp in ps)
        {
            //进行编码
            if (sb.Length > 0) sb.Append('&');
            // Keys are trimmed but values are not, so the pairs (" a ", "1") and ("b", " 2") give
            // "a=1&b= 2"; an '&' goes only before the second and later pairs.
            sb.Append(encodeFunc(kvp.Key.Trim(), encoding));
            sb.Append('=');
            sb.Append(encodeFunc(kvp.Value, encoding));
        }
        return sb.ToString();
    }
    /// <summary>
    /// 将查询字符串转换为Post内容
    /// </summary>
    /// <param name="queryString">要转换的查询参数,需要自己先进行Uri.EscapeDataString转义</param>
    /// <param name="separator">键值对分分隔符</param>
    /// <param name="assignment">赋值分隔符</param>
    /// <param name="encoding">编码</param>
    /// <param name="encodeFunc">编码方式，为空时，使用encoding</param>
    /// <returns></returns>
    private static string BuildContent(string queryString, ICollection<string> separator = null, string assignment = null, Encoding? encoding = null, Func<string, Encoding?, string> encodeFunc = null)
    {
        encoding ??= Encoding.UTF8;
        ICollection<KeyValuePair<string, string>> ps = UrlHelper.PickParams(queryString, encoding, encodeFunc, separator, assignment);
        // encodeFunc goes only to PickParams; here the pair overload falls back to its identity
        // default, so the picked values are not transformed a second time.
        return BuildContent(ps, encoding);
    }
}
