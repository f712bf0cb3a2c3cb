// Stand-in for the Fleck WebSocket server library (not served by NuGet here):
// one accepted connection, its handshake done by hand and its frames by System.Net.WebSockets.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;

namespace Fleck;

/// <summary>Raised by Send once the connection is closing or closed.</summary>
public class ConnectionNotAvailableException(string message) : Exception(message);

internal sealed class WebSocketConnection(TcpClient client) : IWebSocketConnection
{
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    private readonly CancellationTokenSource _abort = new();
    private WebSocket? _ws;
    private int _closing;

    public Action? OnOpen { get; set; }
    public Action? OnClose { get; set; }
    public Action<string>? OnMessage { get; set; }
    public Action<byte[]>? OnBinary { get; set; }
    public bool IsAvailable => Volatile.Read(ref _closing) == 0 && _ws?.State == WebSocketState.Open;
    public WebSocketConnectionInfo ConnectionInfo { get; private set; } = new();

    /// <summary>Handshake, OnOpen, then frames until either side closes; OnClose once at the end.</summary>
    internal async Task Run()
    {
        try
        {
            var stream = client.GetStream();
            var headers = await ReadRequestHeaders(stream);
            // This stub drops a request without Sec-WebSocket-Key and sends no reply, so only RFC
            // 6455 clients connect; Fleck itself also serves the older draft-76 handshake.
            if (!headers.TryGetValue("Sec-WebSocket-Key", out var key)) return;
            ConnectionInfo = new WebSocketConnectionInfo
            {
                ClientIpAddress = ((IPEndPoint)client.Client.RemoteEndPoint!).Address.ToString(),
                Headers = headers
            };
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"), _abort.Token);
            _ws = WebSocket.CreateFromStream(stream, true, null, WebSocket.DefaultKeepAliveInterval);
            OnOpen?.Invoke();
            await ReceiveFrames(_ws);
        }
        catch (Exception) { }
        finally
        {
            Volatile.Write(ref _closing, 1);
            _ws?.Dispose();
            client.Dispose();
            if (_ws != null) OnClose?.Invoke();
        }
    }

    private async Task<Dictionary<string, string>> ReadRequestHeaders(NetworkStream stream)
    {
        var buf = new byte[8192];
        int n = 0;
        while (n < 4 || buf[n - 4] != '\r' || buf[n - 3] != '\n' || buf[n - 2] != '\r' || buf[n - 1] != '\n')
        {
            if (n == buf.Length || await stream.ReadAsync(buf.AsMemory(n, 1), _abort.Token) == 0)
                throw new IOException("No complete handshake request");
            n++;
        }
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in Encoding.ASCII.GetString(buf, 0, n).Split("\r\n").Skip(1))
        {
            int i = line.IndexOf(':');
            if (i > 0) headers[line[..i].Trim()] = line[(i + 1)..].Trim();
        }
        return headers;
    }

    private async Task ReceiveFrames(WebSocket ws)
    {
        var buffer = new byte[8192];
        using var message = new MemoryStream();
        while (true)
        {
            var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), _abort.Token);
            if (r.MessageType == WebSocketMessageType.Close)
            {
                Volatile.Write(ref _closing, 1);
                if (ws.State == WebSocketState.CloseReceived)
                    await Locked(() => ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, _abort.Token));
                return;
            }
            message.Write(buffer, 0, r.Count);
            if (!r.EndOfMessage) continue;
            var data = message.ToArray();
            message.SetLength(0);
            if (r.MessageType == WebSocketMessageType.Text) OnMessage?.Invoke(Encoding.UTF8.GetString(data));
            else OnBinary?.Invoke(data);
        }
    }

    /// <summary>Sends a close frame; a peer that does not answer it within a second is cut off.</summary>
    public void Close()
    {
        if (Interlocked.Exchange(ref _closing, 1) != 0) return;
        var ws = _ws;
        if (ws == null) { _abort.Cancel(); return; }
        _ = Locked(() => ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, _abort.Token))
            .ContinueWith(_ => _abort.CancelAfter(1000));
    }

    public Task Send(string message) => Send(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);

    public Task Send(byte[] message) => Send(message, WebSocketMessageType.Binary);

    private Task Send(byte[] data, WebSocketMessageType type) => IsAvailable
        ? Locked(() => _ws!.SendAsync(new ArraySegment<byte>(data), type, true, _abort.Token))
        : Task.FromException(new ConnectionNotAvailableException("Data sent while closing or after close."));

    private async Task Locked(Func<Task> send)
    {
        await _sendLock.WaitAsync();
        try { await send(); }
        finally { _sendLock.Release(); }
    }
}
