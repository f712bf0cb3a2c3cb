/*
 * Exercises the networking and tasking helpers against real loopback endpoints: a TcClient against
 * an in-process TCP echo listener, a Fleck WebSocket session against a ClientWebSocket, and
 * HttpClientHelper against an HttpListener. It also covers the pure URL and form builders,
 * free-port selection, PortEndPoint equality and the polling helpers. Results that arrive
 * asynchronously are captured by event handlers that push into concurrent collections. Until then
 * polls those collections until a condition holds or a deadline passes. Every listener binds port
 * 0 so the OS picks a free port, and each test disposes its own listener.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Fleck;
using Gardavia.Extension;
using Gardavia.Net;
using Gardavia.Tasking;

namespace Tests;

public class NetTests
{
    /// <summary>
    /// Checks the condition before the deadline, so a condition already true returns true even when
    /// ms is 0. Otherwise it re-checks every 20 ms and returns false once the wall clock passes the
    /// start time plus ms.
    /// </summary>
    static async Task<bool> Until(Func<bool> condition, int ms = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        while (!condition())
        {
            if (DateTime.UtcNow > end) return false;
            await Task.Delay(20);
        }
        return true;
    }

    /// <summary>Loopback TCP peer that echoes each accepted connection and notes when it ends.</summary>
    sealed class EchoPeer : IDisposable
    {
        /// <summary>
        /// Port 0 asks the OS for any free port; Port reads the chosen one back after Start.
        /// </summary>
        readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        /// <summary>
        /// Keyed by accept order, so key 0 is the first connection and key 1 the reconnect that
        /// follows it.
        /// </summary>
        public readonly ConcurrentDictionary<int, TcpClient> Accepted = new();
        /// <summary>
        /// Set when the echo loop for connection i stops, whether the client closed cleanly or the
        /// stream threw.
        /// </summary>
        public readonly ConcurrentDictionary<int, bool> Ended = new();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public EchoPeer()
        {
            _listener.Start();
            // The accept loop has no exit; disposing the listener makes the pending accept fail,
            // which ends this discarded task.
            _ = Task.Run(async () =>
            {
                for (int i = 0; ; i++)
                {
                    var c = await _listener.AcceptTcpClientAsync();
                    Accepted[i] = c;
                    // Echo is not awaited, so the next accept can start while this connection is
                    // still being served.
                    _ = Echo(i, c);
                }
            });
        }

        async Task Echo(int i, TcpClient c)
        {
            var buf = new byte[1024];
            try
            {
                // ReadAsync returning 0 means the client closed its side; until then each chunk is
                // written back unchanged.
                int n;
                while ((n = await c.GetStream().ReadAsync(buf)) > 0) await c.GetStream().WriteAsync(buf.AsMemory(0, n));
            }
            catch (Exception) { }
            // Reached on both a clean end and a caught exception, so Ended records any
            // termination.
            Ended[i] = true;
        }

        public void Dispose() => _listener.Dispose();
    }

    /// <summary>
    /// The factory gives TcClient a new TcpClient on each connect attempt; one test counts how
    /// often it is called.
    /// </summary>
    static TcClient NewTcClient(int port) => new(() => new TcpClient()) { Server = "127.0.0.1", Port = port };

    [Fact]
    public async Task N1_TcClientEchoAndCloseBySelf()
    {
        using var peer = new EchoPeer();
        var client = NewTcClient(peer.Port);
        var got = new ConcurrentQueue<byte>();
        var closes = new ConcurrentQueue<string>();
        client.AfterReceiveData += (_, d) => { foreach (var b in d) got.Enqueue(b); };
        client.AfterClose += (_, r) => closes.Enqueue(r);

        Assert.True(await client.Connect());
        Assert.True(await client.Send(new byte[] { 1, 2, 3 }));
        Assert.True(await Until(() => got.Count == 3));
        Assert.Equal(new byte[] { 1, 2, 3 }, got);

        // Not awaited; the test instead waits for the peer's loop for connection 0 to end. It then
        // expects exactly one AfterClose carrying "done" and no second accepted connection.
        client.CloseAsync("done", true);
        Assert.True(await Until(() => peer.Ended.ContainsKey(0)));
        // Gives a stray second close event or a reconnect time to appear before the once-only
        // assertions run.
        await Task.Delay(700);
        Assert.Equal(["done"], closes);
        Assert.Single(peer.Accepted);
    }

    [Fact]
    public async Task N1_StringSendsItsUtf8Bytes()
    {
        using var peer = new EchoPeer();
        var client = NewTcClient(peer.Port);
        var got = new ConcurrentQueue<byte>();
        client.AfterReceiveData += (_, d) => { foreach (var b in d) got.Enqueue(b); };
        Assert.True(await client.Connect());
        // "hé" encodes to 3 UTF-8 bytes (one for 'h', two for 'é'), which is why the wait is for
        // Count == 3.
        Assert.True(await client.Send("hé"));
        Assert.True(await Until(() => got.Count == 3));
        Assert.Equal(Encoding.UTF8.GetBytes("hé"), got);
        client.CloseAsync("end", true);
    }

    [Fact]
    public async Task N1_InterruptedReconnectTriesMaxTryTimesWhenInterrupted()
    {
        using var peer = new EchoPeer();
        int made = 0;
        // Only the first factory call yields a socket; every later call throws, so each reconnect
        // attempt fails. The initial connect plus one retry after CloseAsync("gone") gives the
        // expected total of 2.
        var client = new TcClient(() => Interlocked.Increment(ref made) == 1 ? new TcpClient() : throw new SocketException())
        { Server = "127.0.0.1", Port = peer.Port, MaxTryTimes = 2, MaxTryTimesWhenInterrupted = 1 };
        Assert.True(await client.Connect());
        client.CloseAsync("gone");
        Assert.True(await Until(() => made >= 2));
        // The extra wait shows that no third attempt follows; MaxTryTimes = 2 does not add retries
        // here.
        await Task.Delay(500);
        Assert.Equal(2, made);
    }

    [Fact]
    public async Task N1_PeerDropLeadsToReconnect()
    {
        using var peer = new EchoPeer();
        var client = NewTcClient(peer.Port);
        Assert.True(await client.Connect());
        // Held so the test can show that a different TcpClient instance replaces it and that the
        // old one is disconnected.
        var first = client.TcpClient!;
        Assert.True(await Until(() => peer.Accepted.ContainsKey(0)));

        peer.Accepted[0].Close();
        // Silent for Interval_HeartBeat (10 s): the heartbeat closes the link as forced, which reconnects.
        Assert.True(await Until(() => peer.Accepted.ContainsKey(1) && client.Connected, 20000));
        Assert.NotSame(first, client.TcpClient);
        Assert.False(first.Connected);
        client.CloseAsync("end", true);
    }

    [Fact]
    public async Task N1_ReconnectClosesPreviousSocket()
    {
        using var peer = new EchoPeer();
        var client = NewTcClient(peer.Port);
        Assert.True(await client.Connect());
        // A second Connect on a live client is expected to end connection 0 within 3 s while
        // connection 1 stays open.
        Assert.True(await client.Connect());
        Assert.True(await Until(() => peer.Ended.ContainsKey(0), 3000));
        Assert.False(peer.Ended.ContainsKey(1));
        client.CloseAsync("end", true);
    }

    /// <summary>A stand-in WebSocketServer whose config makes a FleckWebSocketServer, and a client connected to it.</summary>
    static async Task<(WebSocketServer server, ClientWebSocket ws, Func<FleckWebSocketServer> session, ConcurrentQueue<string> msgs, ConcurrentQueue<string> closes)> OpenSession()
    {
        // Set by the server callback when a client connects. It is returned as a lambda so callers
        // read the assigned value later rather than the null held at this point.
        FleckWebSocketServer? session = null;
        var msgs = new ConcurrentQueue<string>();
        var closes = new ConcurrentQueue<string>();
        var server = new WebSocketServer("ws://127.0.0.1:0");
        server.Start(socket =>
        {
            session = new FleckWebSocketServer(socket);
            session.BindClientEvents();
            session.AfterReceiveMsg += (_, m) => msgs.Enqueue(m);
            session.AfterClose += (_, r) => closes.Enqueue(r);
        });
        var ws = new ClientWebSocket();
        ws.Options.SetRequestHeader("X-Forwarded-For", "10.1.2.3, 127.0.0.1");
        // The 5 s token bounds the connect and handshake so a dead server fails the test instead
        // of hanging.
        await ws.ConnectAsync(new Uri($"ws://127.0.0.1:{server.Port}/"), new CancellationTokenSource(5000).Token);
        return (server, ws, () => session!, msgs, closes);
    }

    static async Task<string> Receive(ClientWebSocket ws)
    {
        var buf = new byte[1024];
        using var cts = new CancellationTokenSource(5000);
        var r = await ws.ReceiveAsync(buf, cts.Token);
        // Reads a single receive of at most 1024 bytes; a close frame maps to "<close>" so tests
        // can compare plain strings.
        return r.MessageType == WebSocketMessageType.Close ? "<close>" : Encoding.UTF8.GetString(buf, 0, r.Count);
    }

    static Task SendText(ClientWebSocket ws, string text) =>
        ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    [Fact]
    public async Task N2_FleckSessionMessagesAndClientCloseCommand()
    {
        var (server, ws, session, msgs, closes) = await OpenSession();
        using var _ = server;
        using var __ = ws;

        await SendText(ws, "{\"Cmd\":\"Hi\"}");
        Assert.True(await Until(() => msgs.Contains("{\"Cmd\":\"Hi\"}")));
        Assert.Equal(IPAddress.Parse("10.1.2.3"), session().WebSocket.GetClientIpAddress());
        Assert.True(await session().Send("to client"));
        Assert.Equal("to client", await Receive(ws));

        // The close command must make the server send a close frame, raise AfterClose once, and
        // never reach AfterReceiveMsg.
        await SendText(ws, "{\"Cmd\":\"Close\"}");
        Assert.Equal("<close>", await Receive(ws));
        // Completes the close handshake from the client side. The bounded wait afterwards only
        // gives a duplicate close event time to show up, so its result is ignored.
        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        await Until(() => closes.Count > 1, 700);
        Assert.Single(closes);
        Assert.DoesNotContain("{\"Cmd\":\"Close\"}", msgs);
    }

    [Fact]
    public async Task N2_CloseAsyncRaisesAfterCloseOnceWithReason()
    {
        var (server, ws, session, _, closes) = await OpenSession();
        using var _s = server;
        using var _w = ws;

        // A server-initiated close; the reason passed here is expected as the only AfterClose
        // argument.
        session().CloseAsync("bye");
        Assert.Equal("<close>", await Receive(ws));
        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        await Until(() => closes.Count > 1, 700);
        Assert.Equal(["bye"], closes);
    }

    [Fact]
    public async Task N3_HttpClientHelperAgainstLoopbackListener()
    {
        int port;
        // A probe listener takes a free port and releases it so HttpListener can register a prefix
        // on that port.
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; }
        var url = $"http://127.0.0.1:{port}/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Replies with method, content type, query value q, the Cache-Control header and the body
        // joined by '|', so each assertion checks a field by position. The path /missing gets
        // status 404.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var c = await listener.GetContextAsync();
                var body = await new StreamReader(c.Request.InputStream).ReadToEndAsync();
                c.Response.StatusCode = c.Request.Url!.AbsolutePath == "/missing" ? 404 : 200;
                var rq = c.Request;
                var echo = $"{rq.HttpMethod}|{rq.ContentType}|{rq.QueryString["q"]}|{rq.Headers["Cache-Control"]}|{body}";
                await c.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(echo));
                c.Response.Close();
            }
        });

        var json = await HttpClientHelper.PostJson(url + "json", "{\"a\":1}");
        Assert.True(json.success);
        Assert.StartsWith("POST|application/json|", json.returnContent);
        Assert.EndsWith("|{\"a\":1}", json.returnContent);

        // The value mixes a space, '&', '=' and a non-ASCII character; getting it back intact
        // shows it was encoded as one value.
        var get = await HttpClientHelper.GetResponseString(url + "get", ps: [new("q", "a b&c=中")]);
        Assert.Equal((HttpStatusCode.OK, true), (get.status, get.success));
        Assert.Equal("GET||a b&c=中|no-cache|", get.returnContent);
        // The no-cache header seen by the server must be set per request, not left on the shared
        // client's default headers.
        Assert.Null(HttpClientor.Instance.Client.DefaultRequestHeaders.CacheControl);

        // The server echo must show a multipart boundary content type, the file part's name and
        // filename, the file bytes and the k=v field part.
        var file = await HttpClientHelper.MultipartPostFile(url + "up", "a.txt", "file-data"u8.ToArray(), ps: [new("k", "v")]);
        Assert.True(file.success);
        Assert.StartsWith("POST|multipart/form-data; boundary=", file.returnContent);
        Assert.Contains("name=a.txt; filename=a.txt", file.returnContent);
        Assert.Contains("file-data", file.returnContent);
        Assert.Contains("name=k\r\n\r\nv\r\n", file.returnContent);

        var missing = await HttpClientHelper.GetResponseString(url + "missing");
        Assert.Equal((HttpStatusCode.NotFound, false), (missing.status, missing.success));
    }

    [Fact]
    public async Task N4_UrlsAndFormBodies()
    {
        // Appends with '?' or with '&' depending on whether the URL already has a query; values
        // are expected unencoded.
        Assert.Equal("http://h/p?a=1&b=x y", "http://h/p".UrlAddParams([new("a", "1"), new("b", "x y")]));
        Assert.Equal("http://h/p?z=0&a=1", "http://h/p?z=0".UrlAddParams([new("a", "1")]));
        // A leading '?' is skipped, %20 is decoded, and a segment without '=' becomes a parameter
        // with an empty name and the text as its value.
        Assert.Equal([new("a", "1"), new("b", "x y"), new("", "c")], UrlHelper.PickParams("?a=1&b=x%20y&c"));
        Assert.Equal((2, true), UrlHelper.PickParamValue<int>("a=1&b=2", "b"));
        // A value that cannot convert to int yields false in the second tuple item.
        Assert.False(UrlHelper.PickParamValue<int>("a=x", "a").Item2);
        Assert.Equal("a=1&b=2", UrlHelper.BuildQueryString([new("a", "1"), new("b", "2")]));

        // Names are trimmed (" x " becomes "x"), values are kept raw, and an empty value still
        // produces "y=".
        Assert.Equal("x=1 2&y=", await new PostContent([new(" x ", "1 2"), new("y", "")]).ReadAsStringAsync());
        // The string is split on the given separators and the pairs are rejoined with '&'.
        Assert.Equal("a=1&b=2", await new PostContent("a=1;b=2", [";"]).ReadAsStringAsync());
        var raw = new PostContent("raw text", Encoding.UTF8);
        Assert.Equal("raw text", await raw.ReadAsStringAsync());
        Assert.Equal("application/x-www-form-urlencoded", raw.Headers.ContentType!.MediaType);

        var form = new NameValueCollection { { "", "skip" }, { "a", " x y " }, { " b ", "1&2" } };
        // An entry with an empty name is dropped. With ApplyTrim, names and values are trimmed,
        // then a space becomes %20 and '&' becomes %26.
        Assert.Equal("a=x%20y&b=1%262", Encoding.UTF8.GetString(form.ToPostContent(ApplyTrim: true)));
    }

    [Fact]
    public void N5_IdlePortAndPortEndPoint()
    {
        // Two neighbouring ports p and p + 1 held by listeners, inside the range p - 1 .. p + 2.
        var held = new List<TcpListener>();
        // Up to 20 tries to find a free port p whose neighbour p + 1 also binds; if p + 1 is
        // taken, every listener is disposed and the search restarts.
        int p = 0;
        for (int tries = 0; held.Count < 2 && tries < 20; tries++)
        {
            held.ForEach(l => l.Dispose());
            held = [new TcpListener(IPAddress.Loopback, 0)];
            held[0].Start();
            p = ((IPEndPoint)held[0].LocalEndpoint).Port;
            try { var next = new TcpListener(IPAddress.Loopback, p + 1); next.Start(); held.Add(next); }
            catch (SocketException) { }
        }
        try
        {
            Assert.Equal(2, held.Count);
            for (int i = 0; i < 50; i++)
            {
                // Within p - 1 .. p + 2 only p - 1 and p + 2 are not held by these listeners. The
                // 50 repeats check that no call returns a held port.
                int r = Local.GetIdelPort(1, p - 1, p + 2);
                Assert.InRange(r, p - 1, p + 2);
                Assert.NotEqual(p, r);
                Assert.NotEqual(p + 1, r);
            }
        }
        finally { held.ForEach(l => l.Dispose()); }

        // Expected equality: a default instance, address Any and port 0 all match loopback:80,
        // while port 81 or the IPv6 loopback does not. The HashSet check requires GetHashCode to
        // agree with that equality.
        var loop80 = new PortEndPoint { EndPoint = new IPEndPoint(IPAddress.Loopback, 80) };
        Assert.True(new PortEndPoint() == loop80);
        Assert.True(loop80.Equals((object)new PortEndPoint { EndPoint = new IPEndPoint(IPAddress.Any, 80) }));
        Assert.True(loop80 == new PortEndPoint { EndPoint = new IPEndPoint(IPAddress.Loopback, 0) });
        Assert.True(loop80 != new PortEndPoint { EndPoint = new IPEndPoint(IPAddress.Loopback, 81) });
        Assert.Contains(loop80, new HashSet<PortEndPoint> { new() { EndPoint = new IPEndPoint(IPAddress.Any, 80) } });
        Assert.False(loop80.Equals(new PortEndPoint { EndPoint = new IPEndPoint(IPAddress.IPv6Loopback, 80) }));
    }

    /// <summary>
    /// Counts each hook call; Ticks uses Interlocked because CycleSubWork runs on the cycle's own
    /// loop.
    /// </summary>
    sealed class CountingCycle : CycleTask
    {
        public int Before, Ticks, Final;
        protected override Task<bool> BeforeCycleWork() { Before++; return Task.FromResult(true); }
        protected override Task CycleSubWork() { Interlocked.Increment(ref Ticks); return Task.CompletedTask; }
        protected override Task FinallyCycleWork() { Final++; return Task.CompletedTask; }
    }

    [Fact]
    public async Task N6_PollingHelpersAndCycleTask()
    {
        int n = 0;
        // Becomes true on the third evaluation of the condition, within the 2000 ms limit and
        // polling every 5 ms.
        Assert.True(await TaskHelper.WaitUntil(default, () => Interlocked.Increment(ref n) >= 3, 2000, 5));
        bool flag = false;
        Assert.False(await TaskHelper.WaitUntil(default, () => flag, 100, 5));
        flag = true;

        int done = 0;
        // done ends at exactly 3, so the stop condition is checked after each run of the action.
        Assert.True(await TaskHelper.DoUntil(new CancellationTokenSource(), () => ++done > 0, () => done >= 3, Interval: 5));
        Assert.Equal(3, done);
        int w = 0;
        // Ends once the first delegate returns true; w stops at 2.
        Assert.True(await TaskHelper.WhileDo(new CancellationTokenSource(), () => w >= 2, () => ++w > 0, Interval: 5));
        Assert.Equal(2, w);
        bool? timedOut = null;
        // When the timeout is hit, the fail callback receives true.
        Assert.False(await TaskHelper.WhileDo(new CancellationTokenSource(), () => false, () => true, fail: t => timedOut = t, Timeout: 50, Interval: 5));
        Assert.True(timedOut);

        var cycle = new CountingCycle();
        var loop = cycle.Start();
        Assert.True(await Until(() => cycle.Ticks >= 3));
        // A second Start returns the running task rather than starting a new loop.
        Assert.Same(loop, cycle.Start());
        cycle.Stop();
        // Stop must run FinallyCycleWork once, and BeforeCycleWork must have run only once for the
        // whole loop.
        Assert.True(await Until(() => cycle.Final == 1));
        Assert.Equal(1, cycle.Before);
    }

    [Fact]
    public async Task N6_WaitUntilEndsOnCancelAndStopsPolling()
    {
        using var cts = new CancellationTokenSource(100);
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // The token cancels at 100 ms, long before the condition could become true at 800 ms; a
        // timeout of -1 leaves cancellation as the only way out.
        Assert.False(await TaskHelper.WaitUntil(cts.Token, () => sw.ElapsedMilliseconds > 800, -1, 20));
        Assert.True(sw.ElapsedMilliseconds < 500);
        Assert.False(await TaskHelper.WaitUntil(cts.Token, () => false, 200));
        Assert.False(await TaskHelper.WaitUntil(cts.Token, () => true, () => false));

        int calls = 0;
        // After the 200 ms timeout, at most one more condition call may arrive within 300 ms,
        // which shows polling has stopped.
        Assert.False(await TaskHelper.WaitUntil(default, () => Interlocked.Increment(ref calls) < 0, 200, 20));
        var after = calls;
        await Task.Delay(300);
        Assert.InRange(calls, after, after + 1);
    }
}
