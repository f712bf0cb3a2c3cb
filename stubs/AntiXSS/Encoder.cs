// Stand-in for the AntiXSS library (Microsoft.Security.Application.Encoder), not served by NuGet
// here: the encoders Gardavia calls, handed on to .NET's own.
using System.Net;
using System.Text;
using System.Web;

namespace Microsoft.Security.Application;

public static class Encoder
{
    public static string HtmlEncode(string input) => WebUtility.HtmlEncode(input) ?? string.Empty;

    public static string UrlEncode(string input) => UrlEncode(input, Encoding.UTF8);

    /// <summary>Percent-encodes the bytes of <paramref name="input"/> in the given encoding; a space becomes %20.</summary>
    public static string UrlEncode(string input, Encoding inputEncoding) =>
        (HttpUtility.UrlEncode(input, inputEncoding) ?? string.Empty).Replace("+", "%20");
}
