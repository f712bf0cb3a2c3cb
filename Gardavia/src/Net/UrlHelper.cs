/*
 * Splits, builds and parses URL query strings with plain string operations. Each method turns null
 * inputs into defaults and passes every base url, key or value through an encode delegate with the
 * given encoding. That delegate is the identity unless supplied, except in PickParams, which
 * URL-decodes by default. PickQueryString extracts the text after a separator and PickParams
 * splits it into key/value pairs, while BuildQueryString and UrlAddParams join pairs back into
 * text.
 */
using System.Net;
using System.Text;
using Gardavia.Extension;

namespace Gardavia.Net;

public static class UrlHelper
{
    #region 地址参数
    /// <summary>提取去掉参数后的url地址</summary>
    public static (string url, string separator) GetUrlWithoutParams(string? url, ICollection<string>? separators = null, Encoding? encoding = null, Func<string, Encoding, string>? encodeQuery = null)
    {
        url ??= string.Empty; 
        separators ??= new List<string> { "?", "#" }; 
        encoding ??= Encoding.UTF8; 
        encodeQuery ??= (str, _) => str; 

        // Each entry pairs a separator's position with the separator, and a negative position
        // means it was not found.
        var idxs = url.IndexOf(separators);
        if (idxs.All(x => x.Item1 < 0))
        {
            // With no separator present, the whole url is returned with the first separator, which
            // is "?" by default.
            return (encodeQuery(url, encoding) ?? string.Empty, separators.First());
        }

        Tuple<int, string>? matchSep = null;
        // The earliest separator wins, so "a#b?c" yields ("a", "#"), and the base excludes the
        // separator itself.
        foreach (var idx in idxs.Where(x => x.Item1 > -1))
        {
            if (matchSep == null)
            {
                matchSep = idx;
            }
            else if (idx.Item1 < matchSep.Item1)
            {
                matchSep = idx;
            }
        }

        return (encodeQuery(url[..matchSep!.Item1], encoding) ?? string.Empty, matchSep.Item2);
    }

    /// <summary>URL添加参数</summary>
    public static string UrlAddParams(this string? url, ICollection<KeyValuePair<string?, string?>>? ps = null, Encoding? encoding = null, Func<string?, Encoding, string?>? encodeQuery = null)
    {
        url ??= string.Empty;
        encoding ??= Encoding.UTF8;
        encodeQuery ??= (str, _) => str;

        if (ps == null || ps.Count == 0)
        {
            return url;
        }

        // Each pair is written as key=value, and null keys or values become empty text under the
        // default identity encoder.
        var qStr = ps.Select(p => $"{encodeQuery(p.Key, encoding)}={encodeQuery(p.Value, encoding)}").ToList();
        var qStrFull = string.Join('&', qStr);
        if (!string.IsNullOrWhiteSpace(qStrFull))
        {
            // Appends with & when the url already has a ?, so "p?a=0" plus x=1 gives "p?a=0&x=1".
            url += $"{(url.Contains('?') ? '&' : '?')}{qStrFull}";
        }

        return url;
    }

    /// <summary>提取问号后参数</summary>
    public static string PickQueryString(string? url, string? separator = null)
    {
        url ??= string.Empty;
        separator ??= "?";
        var qStr = string.Empty;
        var sIdx = url.IndexOf(separator, StringComparison.Ordinal);
        if (sIdx != -1)
        {
            // Only the text after the first separator is kept: "a?b=1" gives "b=1", and a missing
            // separator gives an empty string.
            qStr = url[(sIdx + separator.Length)..];
        }

        return qStr;
    }

    /// <summary>提取参数</summary>
    public static ICollection<KeyValuePair<string?, string?>> PickParams(string? queryString, Encoding? encoding = null, Func<string, Encoding, string>? encodeQuery = null, ICollection<string?>? separator = null, string? assignment = null)
    {
        queryString ??= string.Empty;
        separator ??= new List<string?> { "&" };
        assignment ??= "=";
        encoding ??= Encoding.UTF8;
        encodeQuery ??= (str, _) => WebUtility.UrlDecode(str);

        // All leading ?, # and & characters are stripped, so "?a=1" parses like "a=1".
        queryString = queryString.TrimStart('?', '#', '&');
        // Empty pieces are dropped and only the first assignment splits a piece. A piece without =
        // becomes the value under an empty key, so "a=1&&b&c=d=e" gives (a,1), (empty,b) and
        // (c,d=e).
        return queryString.Split(separator.ToArray()!, StringSplitOptions.RemoveEmptyEntries)
            .Select(strKv => new
            {
                strKv,
                idx = strKv.IndexOf(assignment, StringComparison.Ordinal)
            })
            .Select(split => new
            {
                split,
                k = encodeQuery(split.idx == -1 ? string.Empty : split.strKv[..split.idx], encoding) ?? string.Empty
            })
            .Select(keyed => new
            {
                keyed,
                v = encodeQuery(keyed.split.idx != -1 ? keyed.split.strKv[(keyed.split.idx + assignment.Length)..] : keyed.split.strKv, encoding) ?? string.Empty
            })
            .Select(pair => new KeyValuePair<string?, string?>
            (pair.keyed.k, pair.v))
            .ToList();
    }

    /// <summary>从URL参数中获取参数</summary>
    public static (T?, bool) PickParamValue<T>(string? queryString, string? key, Encoding? encoding = null, Func<string?, Encoding, string?>? encodeFunc = null, ICollection<string?>? separator = null, string? assignment = null)
    {
        queryString ??= string.Empty;
        separator ??= new List<string?> { "&" };
        assignment ??= "=";
        encoding ??= Encoding.UTF8;
        encodeFunc ??= (str, _) => str;

        queryString = queryString.TrimStart('?', '#', '&');
        try
        {
            // Parses exactly like PickParams but does no decoding by default. It returns only the
            // first pair whose key equals the given key, compared ordinally and case-sensitively.
            var kv = queryString.Split(separator.ToArray()!, StringSplitOptions.RemoveEmptyEntries)
                .Select(strKv => new
                {
                    strKv,
                    idx = strKv.IndexOf(assignment, StringComparison.Ordinal)
                })
                .Select(split => new
                {
                    split,
                    k = encodeFunc!(split.idx == -1 ? string.Empty : split.strKv[..split.idx], encoding) ?? string.Empty
                })
                .Select(keyed => new
            {
                keyed,
                v = encodeFunc!(keyed.split.idx != -1 ? keyed.split.strKv[(keyed.split.idx + assignment.Length)..] : keyed.split.strKv, encoding) ?? string.Empty
            })
                .Select(pair => new KeyValuePair<string?, string?>
                    (pair.keyed.k, pair.v))
                .FirstOrDefault(x => key!.Equals(x.Key));
            return Cast.TryChangeTypeT<T>(kv.Value);
        }
        catch
        {
            // Any exception raised while splitting, matching or converting, including a null key
            // once pairs exist, ends as (default, false).
            return (default, false);
        }
    }
    #endregion


    #region 往返URL

    /// <summary>
    /// 构建参数.
    /// 将KeyValue集合转换为URL.
    /// </summary>
    public static string BuildQueryString(ICollection<KeyValuePair<string?, string?>>? ps, Encoding? encoding = null, Func<string, Encoding, string>? encodeQuery = null)
    {
        encoding ??= Encoding.UTF8;
        encodeQuery ??= (str, _) => str;

        if (ps == null || ps.Count == 0)
        {
            return string.Empty;
        }

        var qStr = ps.Select(p => $"{encodeQuery(p.Key!, encoding)}={encodeQuery(p.Value!, encoding)}").ToList();
        // Pairs are joined by & with no leading ?, so {(x,1),(y,2)} gives "x=1&y=2".
        return string.Join('&', qStr);
    }
    #endregion
}
