/*
 * Picks a client IP for a Fleck connection, preferring the first X-Forwarded-For entry over the
 * socket's reported address.
 */
#region
using Fleck;
#endregion

namespace Gardavia.Extension;

/// <summary> Fleck 扩展 </summary>
public static class Ext_FleckWebSocket
{
    /// <summary> 获取客户端IP(X-Forwarded-For优先) </summary>
    public static System.Net.IPAddress GetClientIpAddress(this IWebSocketConnection me)
    {
        // IPAddress.Any is returned when the connection is unavailable or no address parses.
        var result = System.Net.IPAddress.Any;
        if (!me.IsAvailable) return result;
        if (System.Net.IPAddress.TryParse(me.ConnectionInfo.ClientIpAddress, out var localIp))
        {
            result = localIp;
        }
        if (!me.ConnectionInfo.Headers.TryGetValue("X-Forwarded-For", out var orgIp))
            return result;
        var lstIp = orgIp.Split(',', StringSplitOptions.RemoveEmptyEntries);
        if (lstIp.Length == 0) return result;
        // Only the leftmost entry is tried; if it fails to parse, the socket address stays.
        if (System.Net.IPAddress.TryParse(lstIp[0], out var remoteIp))
        {
            result = remoteIp;
        }
        return result;
    }
}
