// Stand-in for the Fleck WebSocket server library (not served by NuGet here):
// the server that listens at a ws:// location, built on .NET's own sockets.
using System.Net;
using System.Net.Sockets;

namespace Fleck;

/// <summary>Listens at a ws:// location and hands each accepted connection to the caller.</summary>
public class WebSocketServer : IDisposable
{
    private readonly TcpListener _listener;

    public WebSocketServer(string location)
    {
        var uri = new Uri(location);
        Location = location;
        _listener = new TcpListener(IPAddress.Parse(uri.Host.Trim('[', ']')), uri.Port);
    }

    public string Location { get; }

    /// <summary>The port listened on (the one the system chose when the location gives 0).</summary>
    public int Port { get; private set; }

    /// <summary>Starts listening; <paramref name="config"/> is called for each accepted connection before its handshake.</summary>
    public void Start(Action<IWebSocketConnection> config)
    {
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptLoop(config);
    }

    private async Task AcceptLoop(Action<IWebSocketConnection> config)
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            var connection = new WebSocketConnection(client);
            config(connection);
            _ = connection.Run();
        }
    }

    /// <summary>Stops listening; connections already open stay open.</summary>
    public void Dispose() => _listener.Stop();
}
