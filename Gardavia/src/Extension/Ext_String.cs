/*
 * String extension helpers for cleanup, searching, escaping and simple checks. XML escaping is
 * done by hand. HTML and URL encoding use the Encoder class from Microsoft.Security.Application,
 * while decoding uses HttpUtility. IsInt, IsNum, IsIP4 and MaybeSqlInjection only inspect
 * characters or patterns and do not parse values. DivestNum uses IsNum to sort split pieces into
 * numbers and text.
 */
using Microsoft.Security.Application;
using System.Text.RegularExpressions;
using System.Web;

namespace Gardavia.Extension;
/// <summary>
/// 字符串的便捷操作
/// </summary>
public static partial class Ext_String
{
    #region system.string
    /// <summary>
    /// 空格去掉, 保留字符串
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string RemoveWhiteSpaces(this string me)
    {
        if (string.IsNullOrEmpty(me)) return me;
        var sb = new System.Text.StringBuilder();
        // WhiteSpaces holds CR, LF, tab, space, ideographic space U+3000, no-break space U+00A0
        // and zero-width non-joiner U+200C. Only these are removed; other Unicode spaces stay.
        // Null or empty input is returned unchanged.
        foreach (var ch in me.Where(c => !WhiteSpaces.Contains(c)))
        {
            sb.Append(ch);
        }
        return sb.ToString();
    }
    /// <summary>
    /// 返回Index和匹配的字符串
    /// </summary>
    /// <param name="me"></param>
    /// <param name="subs"></param>
    /// <returns></returns>
    public static List<System.Tuple<int, string>> IndexOf(this string me, IEnumerable<string> subs)
    {
        // Gives one tuple per entry of subs, in the same order, holding its first ordinal index or
        // -1 when absent. For example, "abcab" with ["b","x"] gives (1,"b") and (-1,"x").
        return subs.Select(sub =>
            new System.Tuple<int, string>(me.IndexOf(sub, StringComparison.Ordinal), sub)
        ).ToList();
    }
    /// <summary>
    /// 重复
    /// </summary>
    /// <param name="me"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    public static string Repeate(this string me, int count)
    {
        var result = new System.Text.StringBuilder();
        // A zero or negative count gives an empty string.
        if (count < 0) count = 0;
        for (var i = 0; i < count; i++)
        {
            result.Append(me);
        }
        return result.ToString();
    }

    #region 字符串转义
    /// <summary>
    /// XML特殊字符过滤替换
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string XmlEncode(this string me)
    {
        // & is replaced first, so the ampersands of entities added afterwards are not escaped
        // again: "<" becomes "&lt;", not "&amp;lt;".
        return me
            .Replace("&", "&amp;")
            .Replace("\"", "&quot;")
            .Replace("'", "&apos;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;");
    }
    /// <summary>
    /// XML字符解码
    /// </summary>
    /// <param name="me"></param>
    public static string XmlDecode(this string me)
    {
        // "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;" and XmlEncode is undone exactly.
        return me
            .Replace("&quot;", "\"")
            .Replace("&apos;", "'")
            .Replace("&lt;", "<")
            .Replace("&gt;", ">")
            .Replace("&amp;", "&");
    }

    /// <summary>
    /// HTML字符编码
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string HtmlEncode(this string me)
    {
        return Encoder.HtmlEncode(me);
    }

    /// <summary>
    /// HTML字符解码
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string HtmlDecode(this string me)
    {
        return HttpUtility.HtmlDecode(me);
    }

    /// <summary>
    /// URL编码
    /// </summary>
    /// <param name="me"></param>
    /// <param name="encoding"></param>
    /// <returns></returns>
    public static string UrlEncode(this string me, System.Text.Encoding? encoding = null)
    {
        // UTF-8 is used when no encoding is given.
        encoding ??= System.Text.Encoding.UTF8;
        return Encoder.UrlEncode(me, encoding);
    }

    /// <summary>
    /// URL解码
    /// </summary>
    public static string UrlDecode(this string me)
    {
        return HttpUtility.UrlDecode(me);
    }

    /// <summary>
    /// Javascript编码
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string JsEncode(this string me)
    {
        return HttpUtility.JavaScriptStringEncode(me);
    }
    #endregion

    /// <summary>
    /// 获取字符串的一部分,简化的方式
    /// </summary>
    /// <param name="str"></param>
    /// <param name="idxBegin"></param>
    /// <param name="idxEnd"></param>
    public static string GetRange(this string str, int idxBegin, int idxEnd)
    {
        // Both bounds are clamped to 0..Length and swapped if reversed, so "abcdef".GetRange(4, 1)
        // and GetRange(1, 4) both give "bcd". Equal bounds give an empty string.
        if (idxBegin < 0) idxBegin = 0;
        if (idxEnd < 0) idxEnd = 0;
        if (idxBegin > str.Length) idxBegin = str.Length;
        if (idxEnd > str.Length) idxEnd = str.Length;
        var start = Math.Min(idxBegin, idxEnd);
        var end = Math.Max(idxBegin, idxEnd);
        if (start >= str.Length || start == end) return string.Empty;
        return str[start..end];
    }
    #endregion
    #region unit 从其他来源复制来的方法,对原方法进行了改进
    /// <summary>
    /// 是否为整数
    /// </summary>
    /// <param name="str"></param>
    public static bool IsInt(this string str)
    {
        // Null or blank input gives false. A single dot is accepted only at the end, so "-12."
        // passes (dot and sign removed, leaving "12") while "1.5" fails.
        str = string.IsNullOrWhiteSpace(str) ? string.Empty : str.Trim();
        if (string.IsNullOrWhiteSpace(str)) return false;
        else if (str.Count(c => c == '.') > 1) return false;
        else if (str.Count(c => c == '.') == 1 && !str.EndsWith('.')) return false;
        str = str.Replace(".", string.Empty);
        if (str.StartsWith('+') || str.StartsWith('-')) str = str[1..];
        if (string.IsNullOrEmpty(str)) return false;
        // char.IsNumber accepts any Unicode number character, not only ASCII 0-9.
        return str.All(char.IsNumber);
    }
    /// <summary>
    /// 是否为有效数值
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static bool IsNum(this string str)
    {
        // Works like IsInt, except the one allowed dot may be anywhere: "-1.5" reduces to "15" and
        // passes, while "." or "+" alone leaves nothing and fails. Letters such as an exponent 'e'
        // fail.
        str = string.IsNullOrWhiteSpace(str) ? string.Empty : str.Trim();
        if (string.IsNullOrWhiteSpace(str)) return false;
        else if (str.Count(c => c == '.') > 1) return false;
        str = str.Replace(".", string.Empty);
        if (str.StartsWith('+') || str.StartsWith('-')) str = str[1..];
        if (string.IsNullOrEmpty(str)) return false;
        return str.All(char.IsNumber);
    }
    /// <summary>
    /// 获取字符串列表中第一个非空字符串
    /// </summary>
    /// <param name="lst"></param>
    public static string? GetFirstMeaningfulString(params string?[] lst)
    {
        // Returns the first entry that is not null or whitespace among all but the last; the last
        // entry is returned as it is, even when blank or null. With no arguments the result is
        // null.
        if (lst.Length == 0) return null;
        for (var i = 0; i < lst.Length - 1; i++)
        {
            if (!string.IsNullOrWhiteSpace(lst[i])) return lst[i];
        }
        return lst.Last();
    }
    #endregion
    #region add
    public static bool MaybeSqlInjection(this string me)
    {
        if (string.IsNullOrWhiteSpace(me)) return false;
        return me.Contains(';') || me.Contains('\'') ||
            me.Contains("--") ||
            me.Contains("/*") || me.Contains("*/") ||
            me.Contains("xp_");
    }
    /// <summary>
    /// 匹配中文(测试比较少,理解可能有误)
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    [GeneratedRegex(@"[\u4E00-\u9FFF]+", RegexOptions.IgnoreCase, "zh-CN")]
    private static partial Regex Regex_Cn();
    public static string GetChineseWord(this string me)
    {
        // Concatenates every run of CJK Unified Ideographs (U+4E00 to U+9FFF) and drops everything
        // else: "a中b文" gives "中文".
        MatchCollection mcRegex = Regex_Cn().Matches(me);
        System.Text.StringBuilder result = new();
        foreach (Match m in mcRegex.Cast<Match>())
        {
            result.Append(m.Value);
        }
        return result.ToString();
    }
    /// <summary>
    /// 匹配IP4
    /// </summary>
    [GeneratedRegex(@"^(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)$")]
    private static partial Regex Regex_IP4();
    public static bool IsIP4(this string IP)
    {
        // The pattern is anchored and needs four dot-separated octets from 0 to 255. The
        // [0-1]\d{2} branch also accepts three-digit forms with leading zeros, such as "010".
        return Regex_IP4().IsMatch(IP);
    }
    /// <summary>
    /// 剔除指定字符,列出其中的数值和文本
    /// 指定字符为' '或char.MinValue时,数值也是文本
    /// </summary>
    /// <param name="me"></param>
    /// <param name="lstNum"></param>
    /// <param name="lstStr"></param>
    /// <param name="separator"></param>
    /// <param name="splitOptions"></param>
    public static void DivestNum<T>(this string me, out List<T> lstNum, out List<string> lstStr, string[] separator, StringSplitOptions splitOptions = StringSplitOptions.RemoveEmptyEntries) where T : struct
    {
        // Both lists are always created, so blank input returns two empty lists rather than null.
        lstNum = [];
        lstStr = [];
        if (string.IsNullOrWhiteSpace(me)) return;
        string[] data = me.Split(separator, splitOptions);
        foreach (string item in data)
        {
            // The choice depends only on IsNum, not on T, so "1.5" is routed to lstNum and through
            // Cast.ChangeTypeT<T> even when T is int.
            if (IsNum(item))
            {
                lstNum.Add(Cast.ChangeTypeT<T>(item));
            }
            else
            {
                lstStr.Add(item);
            }
        }
    }
    /// <summary>
    /// 空白字符
    /// </summary>
    public static string WhiteSpaces { get; } = "\r\n\t \u3000\u00A0\u200C";
    #endregion
}
