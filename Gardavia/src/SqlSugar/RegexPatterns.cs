/*
 * Source-generated regexes for normalizing whitespace and splitting SQL scripts on GO separators.
 */
#region Directives 
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
#endregion

namespace SqlSugar;

public partial class RegexPatterns
{
    [GeneratedRegex(@"\r|\n", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    internal static partial Regex WrapRegex();
    [GeneratedRegex(@"\s+", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    internal static partial Regex SpacesRegex();
    /// <summary>
    /// Multiline anchors ^ and $ at line boundaries, so only lines that hold just GO match.
    /// </summary>
    [GeneratedRegex("^GO$", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled)]
    internal static partial Regex GoRegex();
    /// <summary>
    /// The doubled backslashes match the literal text "\r" or "\n", not actual line breaks. They
    /// also match semicolons around GO.
    /// </summary>
    [GeneratedRegex(@"(\\r|\\n|;)GO(;|\\r|\\n)", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    internal static partial Regex BatchRegex();
}
