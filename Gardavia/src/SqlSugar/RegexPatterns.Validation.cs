/*
 * Partial regex patterns for validating text content and IPv4 addresses.
 */
#region Directives 
using System.Text.RegularExpressions;
#endregion

namespace SqlSugar;

public partial class RegexPatterns
{
    /// <summary>
    /// This matches runs of CJK Unified Ideographs.
    /// </summary>
    [GeneratedRegex(@"[\u4E00-\u9FFF]+", RegexOptions.IgnoreCase)]
    internal static partial Regex ContainsChinese();
    [GeneratedRegex(@"^(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)\.(25[0-5]|2[0-4]\d|[0-1]\d{2}|[1-9]?\d)$")]
    internal static partial Regex VerifyIP();
}
