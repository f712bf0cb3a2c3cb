/*
 * Wraps one Fleck WebSocket connection as a PersistentServer. The text and binary callbacks feed
 * the base receive handlers, and opening the socket starts the heartbeat under CTS_Work's token.
 * Incoming data is pushed by Fleck's events, so the receive task does no reading of its own. Sends
 * go straight to the socket; an exception is logged and reported as false. A close can start from
 * the peer, from a JSON "Close" command, or through DoTask_Close, and CTS_Work decides which path
 * reports it.
 */
using Fleck;
using System;

namespace Gardavia.Net;

/// <summary>
/// 持久型通讯服务类：WebSocket协议（Fleck库）
/// </summary>
public class FleckWebSocketServer : PersistentServer
{
    /// <inheritdoc/>
    public FleckWebSocketServer(IWebSocketConnection webSocket) : base(webSocket)
    {
    }

    /// <summary>
    /// 客户端
    /// </summary>
    public IWebSocketConnection WebSocket => (IWebSocketConnection)Client;

    #region 客户端

    /// <inheritdoc/>
    public override void BindClientEvents()
    {
        // The heartbeat starts only once the handshake has opened the socket, and it stops when
        // CTS_Work is cancelled.
        WebSocket.OnOpen = () =>
        {
            var cancellationToken = CTS_Work.Token;
            StartHeartBeat(cancellationToken);
        };
        WebSocket.OnClose = () => 
        {
            // A close started from this side (CloseAsync cancels CTS_Work first) reports itself
            // through CloseAsync, so the report is skipped here to avoid doing it twice.
            if (!CTS_Work.IsCancellationRequested)
            {
                // When the peer disconnects, CTS_Work is still uncancelled, so the disconnect is
                // reported here.
                OnAfterClose("客户端已断开");
            }
        };
        // Text frames and binary frames go to the overridden handlers, which pass them on to the
        // base class.
        WebSocket.OnMessage = OnAfterReceiveMsg;
        WebSocket.OnBinary = OnAfterReceiveData;
    }
    /// <inheritdoc/>
    public override void UnBindClientEvents()
    {
        // Clearing every callback stops Fleck from calling back into this object after it is
        // unbound.
        WebSocket.OnOpen = null;
        WebSocket.OnClose = null;
        WebSocket.OnMessage = null;
        WebSocket.OnBinary = null;
    }
    /// <inheritdoc/>
    public override bool Connected => WebSocket.IsAvailable;

    /// <inheritdoc/>
    protected override void CloseClient()
    {
        WebSocket.Close();
    }

    #endregion

    #region 处理连接管理

    /// <inheritdoc/>
    public override bool ShouldClose
    {
        get 
        {
            // The idle timeout is read from config and parsed as seconds on every check. For
            // example, a value of 30 with LastActiveTime at 10:00:00 makes ShouldClose true from
            // just after 10:00:30.
            var timeoutSeconds = double.Parse(Configs.Instance.AppConfig.Get("FleckWebSocketServer:Timeout_Idle").Result);
            return LastActiveTime.AddSeconds(timeoutSeconds) < DateTime.Now;
        }
    }

    #endregion

    #region 管理通讯线程的任务

    #region 关闭

    /// <inheritdoc/>
    protected override async Task<bool> DoTask_Close(string reason)
    {
        var rtn=await base.DoTask_Close(reason);
        // The base close runs first, then the socket is closed; CloseAsync then calls OnAfterClose
        // with the caller's reason.
        WebSocket.Close();
        return rtn;
    }

    #endregion

    #region 发送

    /// <inheritdoc/>
    protected override async Task<bool> DoTask_Send(IList<byte> data, CancellationToken token = default)
    {
        try
        {
            // The byte list is turned into an array for Fleck's Send. Any exception is logged and
            // returned as false instead of being thrown.
            await WebSocket.Send(data.ToArray());
            return true;
        }
        catch (Exception ex)
        {
            log4netHelper.WriteException(ex);
            return false;
        }
    }
    /// <inheritdoc/>
    protected override async Task<bool> DoTask_Send(string msg, CancellationToken token = default)
    {
        try
        {
            await WebSocket.Send(msg);
            return true;
        }
        catch (Exception ex)
        {
            log4netHelper.WriteException(ex);
            return false;
        }
    }

    #endregion

    #region 接收

    /// <inheritdoc/>
    protected override async Task DoTask_Receive(CancellationToken token = default)
    {
        // Fleck pushes frames through OnMessage and OnBinary, so this task only observes the
        // token; a token that is already cancelled makes the delay throw.
        await Task.Delay(0, token);
    }

    #endregion

    #endregion

    #region 接收消息

    /// <inheritdoc/>
    protected override void OnAfterReceiveMsg(string e)
    {
        try
        {
            // Each text frame is parsed as a ParamBase. A parse failure, or any other exception,
            // is logged and the frame is dropped.
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonParams.ParamBase>(e);
            // The command matches without regard to case, so "close" and "CLOSE" both end the
            // session. That frame is not passed on to the base handler.
            if (data.Cmd.Equals("Close", StringComparison.OrdinalIgnoreCase))
            {
                CloseAsync("客户端明确要求断开", false);
                return;
            }
            base.OnAfterReceiveMsg(e);
        }
        catch (Exception ex)
        {
            log4netHelper.WriteException(ex);
        }
    }

    #endregion
}
