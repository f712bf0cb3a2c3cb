// Stand-in for the Fleck WebSocket server library (not served by NuGet here):
// the members that Gardavia calls (the server itself is in WebSocketServer.cs).
namespace Fleck;

/// <summary>One client's WebSocket connection, as the server hands it to the caller.</summary>
public interface IWebSocketConnection
{
    Action? OnOpen { get; set; }
    Action? OnClose { get; set; }
    Action<string>? OnMessage { get; set; }
    Action<byte[]>? OnBinary { get; set; }
    bool IsAvailable { get; }
    WebSocketConnectionInfo ConnectionInfo { get; }
    void Close();
    Task Send(string message);
    Task Send(byte[] message);
}

/// <summary>What the handshake told about the client.</summary>
public class WebSocketConnectionInfo
{
    public string ClientIpAddress { get; init; } = string.Empty;
    public IDictionary<string, string> Headers { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
}
