using System.Collections.Concurrent;
using System.Security.Principal;
using Gardavia.Tasking;
using log4net.Core;

namespace Gardavia.Net;

/// <summary>
///  持久化客户端抽象类
/// </summary>
public abstract class PersistentClient : IDisposable
{
    /// <summary>
    /// To detect redundant calls
    /// </summary>
    protected bool disposedValue;

    /// <summary>
    /// 发送数据队列
    /// </summary>
    public ConcurrentQueue<IList<byte>> SendQueue;
    /// <summary>
    /// 发送消息队列
    /// </summary>
    public ConcurrentQueue<string> SendMsgQueue;
    /// <summary>
    /// 绑定客户端事件
    /// </summary>
    protected abstract void BindClientEvents();
    /// <summary>
    /// 获取是否已经连接
    /// </summary>
    public abstract bool Connected { get; }
    /// <summary>
    /// 解绑客户端事件
    /// </summary>
    protected abstract void UnBindClientEvents();
    /// <summary>
    /// 异步执行连接
    /// </summary>
    /// <param name="token">取消令牌</param>
    /// <returns></returns>
    protected abstract Task DoTask_Connect(CancellationToken token = default);
    /// <summary>
    /// 关闭客户端
    /// </summary>
    protected abstract void CloseClient();
    /// <summary>
    /// 异步执行发送数据
    /// </summary>
    /// <param name="data">待发送的数据</param>
    /// <param name="token">取消令牌</param>
    /// <returns></returns>
    protected abstract Task<bool> DoTask_Send(IList<byte> data, CancellationToken token = default);
    /// <summary>
    /// 异步执行发送数据
    /// </summary>
    /// <param name="msg">待发送的消息</param>
    /// <param name="token">取消令牌</param>
    /// <returns></returns>
    protected abstract Task<bool> DoTask_Send(string msg, CancellationToken token = default);
    /// <summary>
    /// 异步执行接收任务
    /// </summary>
    /// <param name="token">取消令牌</param>
    /// <returns></returns>

    protected abstract Task DoTask_Receive(CancellationToken token = default);

    /// <summary>
    ///  持久化客户端抽象类 构造函数
    /// </summary>
    /// <param name="provider_NewClient">客户端实例提供程序；调用连接方法时将调用此提供程序。</param>
    protected PersistentClient(Func<object> provider_NewClient)
    {
        // Server starts empty rather than null so string checks on it never meet a null before a
        // caller assigns a host.
        this.Server = string.Empty;

        // Both token sources exist from construction, so the first TryConnect can rotate and
        // cancel CTS_Connect into CTS_PreConnect without a null check.
        this.CTS_Connect = new CancellationTokenSource();
        this.CTS_PreConnect = new CancellationTokenSource();
        this.Provider_NewClient = provider_NewClient;
        // Default of 8 attempts for Connect; a negative value means retry without limit and 0
        // means TryConnect makes no attempt and reports failure.
        this.MaxTryTimes = 8;
        // MinValue marks a client that has never attempted a connection.
        this.LastConnectTime = DateTime.MinValue;
        this.CloseReason = string.Empty;

        this.SendQueue = new ConcurrentQueue<IList<byte>>();
        this.SendMsgQueue = new ConcurrentQueue<string>();

        // LastActiveTime starts at construction so ShouldClose does not report idle before the
        // first connect.
        this.LastActiveTime = DateTime.Now;

        this.ReconnectWhenInterrupted = true;
        // -1 means unlimited reconnects after an interruption; 0 disables them in the heartbeat
        // check.
        this.MaxTryTimesWhenInterrupted = -1;
        // Created up front because Connect and DoTask_Close cancel it before any reconnect cycle
        // has replaced it.
        this.CTS_ReconnectWhenInterrupted = new();

    }

    /// <summary>
    ///  ip端点  ip可以输入域名,将从主机名中自动解析成ip。
    ///  比如:"127.0.0.1" 或者 "smtp.qq.com"
    /// </summary>
    public string Server { get; set; }
    /// <summary>
    /// 端口
    /// </summary>
    public int Port { get; set; }
    /// <summary>
    /// 此会话的id标识
    /// </summary>
    public Guid SessionID { get; set; }
    /// <summary>
    /// 客户端实例;如果没有通过构造函数设置,则调用连接方法时将通过Provider_NewClient设置。
    /// </summary>
    public object? Client { get; protected set; }

    /// <summary>
    /// 连接用的任务取消令牌源,每次重试连接都会新建一个
    /// </summary>
    public CancellationTokenSource CTS_Connect { get; set; }
    /// <summary>
    /// 上一次成功连接用的任务取消令牌源
    /// </summary>
    public CancellationTokenSource CTS_PreConnect { get; set; }

    /// <summary>
    /// 客户端实例提供程序,调用连接方法时将调用此提供程序合成新的Client
    /// </summary>
    public Func<object> Provider_NewClient { get; }

    /// <summary>
    /// 释放资源
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // Guards against a second Dispose unbinding client events twice.
        if (!disposedValue)
        {
            if (disposing)
            {
                this.UnBindClientEvents();
            }
            disposedValue = true;
        }
    }
    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
        Dispose(disposing: true);
        // Keeps a derived finalizer from running after explicit disposal.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// 实际重试次数
    /// </summary>
    public int TryTimes { get; set; }
    /// <summary>
    ///设置 最大重试次数  以0秒为间隔，-1代表无限重试
    /// </summary>
    public int MaxTryTimes { get; set; }
    /// <summary>
    /// 最后一次连接的时间。
    /// 如果为MinValue,说明从来没连接过
    /// </summary>
    public DateTime LastConnectTime { get; private set; }

    /// <summary>
    /// 异步执行连接（设置最大重试次数）
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<bool> Connect(CancellationToken token = default)
    {
        // Cancels any reconnect cycle already running so a manual connect does not race with it.
        await this.CTS_ReconnectWhenInterrupted.CancelAsync();
        // The retry loop blocks on .Result, so it runs on a dedicated long-running thread instead
        // of a pool thread.
        return await Task.Factory.StartNew(() => TryConnect(this.MaxTryTimes, token).Result, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// 尝试连接
    /// </summary>
    /// <param name="maxTryTimes">设置 最大重试次数  以0秒为间隔，-1代表无限重试</param>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    protected async Task<bool> TryConnect(int maxTryTimes, CancellationToken token = default)
    {
        try
        {
            bool success = false;
            // TryTimes counts attempts within this call only; it restarts at 0 each time.
            this.TryTimes = 0;
            // A negative maxTryTimes keeps looping until success or cancellation of token.
            while (maxTryTimes < 0 || this.TryTimes < maxTryTimes)
            {
                // Each attempt gets a fresh CTS_Connect, and cancelling the previous one stops the
                // receive, send and heartbeat tasks tied to the last connection.
                this.CTS_PreConnect = this.CTS_Connect;
                this.CTS_Connect = new CancellationTokenSource();
                await this.CTS_PreConnect.CancelAsync();

                // Checked after rotation so a cancelled caller still leaves the previous
                // connection's tasks cancelled.
                token.ThrowIfCancellationRequested();

                // The attempt stops either when the caller cancels or when a later rotation or
                // CloseAsync cancels CTS_Connect.
                CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(token, this.CTS_Connect.Token);
                (bool success, bool isTimeout) attempt = await TryConnectOnce(cts.Token);
                success = attempt.success;
                bool isTimeout = attempt.isTimeout;

                if (success)
                {
                    break;//连接成功就跳出了
                }
                // Only a timed-out attempt fires the per-attempt event; an attempt that threw does
                // not, but still counts as a try.
                if (isTimeout)
                {
                    this.OnAfterConnectTimeoutOnce();
                }

                this.TryTimes++;
            }
            // The overall failure event fires once after all attempts are spent, not per attempt.
            if (!success)
                this.OnAfterConnectTimeout();
            return success;
        }
        catch
        {
            // Cancellation of token lands here, so a cancelled connect returns false without
            // raising AfterConnectTimeout.
            return false;
        }
    }
    /// <summary>
    /// 尝试连接一次
    /// </summary>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    protected async Task<(bool success, bool isTimeout)> TryConnectOnce(CancellationToken token = default)
    {
        try
        {
            // Events are unbound before the old Client is replaced so its handlers cannot fire
            // against the new instance.
            UnBindClientEvents();
            // The old Client is closed before it is replaced, so it does not stay open on the peer.
            try { CloseClient(); }
            catch { }
            this.Client = this.Provider_NewClient();
            this.BindClientEvents();
            // Records the attempt time even when the attempt later fails.
            this.LastConnectTime = DateTime.Now;
            // Timeout is read in seconds from configuration on every attempt; a missing or
            // non-numeric value throws and the attempt returns (false, false).
            float connectTimeout = float.Parse(await Configs.Instance.AppConfig.Get("PersistentClient:ConnectTimeout"));

            CancellationTokenSource cts_once = new();
            CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(token, cts_once.Token);
            // The connect task is not awaited; success is judged only by polling Connected, so a
            // connect that hangs is abandoned and cancelled below.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.DoTask_Connect(cts.Token).Wait(cts.Token);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    //只有这里需要加上错误处理,因为这是一个被遗弃的task,所以必须让其自生自灭
                    log4netHelper.WriteException(ex);
                }
            }, TaskCreationOptions.LongRunning).GetAwaiter();

            // Polls Connected every 40 ms; for example a timeout of 2.5 seconds gives 2500 ms.
            if (await WaitConnectedWithTimeout(connectTimeout, cts.Token))
            {
                // Only a connection that becomes visible within the timeout starts the worker
                // tasks.
                this.OnAfterConnected();
                return (true, false);
            }

            // Cancels the abandoned connect task before tearing the client down, so the client is
            // closed under no live attempt.
            await cts_once.CancelAsync();
            UnBindClientEvents();
            // Close errors are ignored because the attempt is already counted as a timeout.
            try { CloseClient(); }
            catch { }
            return (false, true);

        }
        catch (Exception ex)
        {
            // An attempt that throws is logged and reported through AfterConnectError.
            log4netHelper.WriteException(ex);
            this.OnAfterConnectError(ex);
            return (false, false);
        }
    }

    /// <summary>
    /// 等待连接。并设置超时时间(单位:秒)
    /// </summary>
    /// <param name="timeout">超时时间(单位秒)</param>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    protected async Task<bool> WaitConnectedWithTimeout(float timeout, CancellationToken token = default)
    {
        //等待连接
        int msTimeout = (int)(timeout * 1000);
        // Passing the caller's token lets a cancelled connect stop waiting before the timeout.
        return await TaskHelper.WaitUntil(token, () => this.Connected, msTimeout, 40);
    }

    /// <summary>
    /// 在尝试连接一次超时后ing
    /// </summary>
    public event Action? AfterConnectTimeoutOnce;
    /// <summary>
    /// 触发AfterConnectTimeoutOnce事件
    /// </summary>
    protected void FireAfterConnectTimeoutOnce()
    {
        AfterConnectTimeoutOnce?.Invoke();
    }
    /// <summary>
    /// 在尝试连接一次超时后ing
    /// </summary>
    protected virtual void OnAfterConnectTimeoutOnce()
    {
        this.FireAfterConnectTimeoutOnce();
    }
    /// <summary>
    /// 在连接超时后ing
    /// </summary>
    public event Action? AfterConnectTimeout;
    /// <summary>
    /// 触发AfterConnectTimeout事件
    /// </summary>
    protected void FireAfterConnectTimeout()
    {
        AfterConnectTimeout?.Invoke();
    }
    /// <summary>
    /// 在连接超时后ing
    /// </summary>
    protected virtual void OnAfterConnectTimeout()
    {
        this.FireAfterConnectTimeout();
    }
    /// <summary>
    /// 连接出错后ing
    /// </summary>
    public event Action<Exception>? AfterConnectError;
    /// <summary>
    /// 触发AfterConnectError事件
    /// </summary>
    /// <param name="e"></param>
    protected void FireAfterConnectError(Exception e)
    {
        AfterConnectError?.Invoke(e);
    }
    /// <summary>
    /// 在连接出错后ing
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnAfterConnectError(Exception e)
    {
        this.FireAfterConnectError(e);
    }
    /// <summary>
    /// 连接成功后
    /// </summary>
    public event Action? AfterConnected;
    /// <summary>
    /// 触发AfterConnected事件
    /// </summary>
    protected void FireAfterConnected()
    {
        AfterConnected?.Invoke();
    }
    /// <summary>
    /// 连接成功后
    /// </summary>
    protected virtual void OnAfterConnected()
    {
        // Resets idle time so the heartbeat does not judge a fresh connection idle from an old
        // timestamp.
        this.LastActiveTime = DateTime.Now;
        // All worker tasks share the current CTS_Connect token so the next rotation or close stops
        // them together.
        CancellationToken token = this.CTS_Connect.Token;
        // Queue senders start only when UseSendQueue is set; messages queued otherwise are never
        // drained.
        if (this.UseSendQueue)
            this.StartSend(token);
        this.StartReceive(token);
        this.StartHeartBeat(token);

        this.FireAfterConnected();
    }
    /// <summary>
    /// 关闭连接原因
    /// </summary>
    public string CloseReason { get; set; }
    /// <summary>
    /// 是否被自己关闭的连接，与被迫关闭的连接相区别出来。
    /// </summary>
    public bool IsCloseBySelf { get; protected set; }
    /// <summary>
    /// 在关闭连接前
    /// </summary>
    public event Action<PersistentClient, string>? BeforeClose;
    /// <summary>
    /// 触发BeforeClose事件
    /// </summary>
    /// <param name="e"></param>
    protected void FireBeforeClose(string e)
    {
        BeforeClose?.Invoke(this, e);
    }
    /// <summary>
    /// 在关闭连接前
    /// </summary>
    /// <param name="e">关闭原因</param>
    protected virtual void OnBeforeClose(string e)
    {
        this.FireBeforeClose(e);
    }

    /// <summary>
    /// 在关闭连接后
    /// </summary>
    public event Action<PersistentClient, string>? AfterClose;
    /// <summary>
    /// 触发AfterClose事件
    /// </summary>
    protected void FireAfterClose(string e)
    {
        AfterClose?.Invoke(this, e);
    }
    /// <summary>
    /// 在关闭连接后
    /// </summary>
    protected virtual void OnAfterClose(string e)
    {
        this.FireAfterClose(e);
    }

    /// <summary>
    /// 异步关闭/断开连接
    /// </summary>
    /// <param name="reason">关闭原因</param>
    /// <param name="bySelf">是否自己关闭的,主动断开的连接（这种情况一般是不需要重新连接的）。默认是被迫关闭</param>
    public void CloseAsync(string reason, bool bySelf = false)
    {
        // Recorded before the events fire so BeforeClose handlers can read it; here the default is
        // a forced close.
        this.IsCloseBySelf = bySelf;

        // BeforeClose runs on the caller's thread; the actual close runs in the background so
        // callers inside send or heartbeat paths do not block.
        this.OnBeforeClose(reason);
        Task.Factory.StartNew(() =>
        {
            try
            {

                // OnAfterClose runs only when the close task reports success.
                if (this.DoTask_Close(reason).Result)
                {
                    this.OnAfterClose(reason);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log4netHelper.WriteException(ex);
            }
        }, TaskCreationOptions.LongRunning);
    }
    /// <summary>
    /// 异步执行关闭/断开连接
    /// </summary>
    /// <param name="reason">关闭原因</param>
    /// <returns></returns>
    protected async Task<bool> DoTask_Close(string reason)
    {
        this.CloseReason = reason;
        // Cancelling CTS_Connect stops this connection's receive, send and heartbeat tasks.
        await this.CTS_Connect.CancelAsync();
        // Also stops any reconnect cycle already running; a forced close starts a new one below.
        await this.CTS_ReconnectWhenInterrupted.CancelAsync();
        // Close failures are ignored so the close always reports success.
        try { CloseClient(); }
        catch { }
        // A forced close reconnects while ReconnectWhenInterrupted is on; a close by self does not.
        if (!this.IsCloseBySelf && this.ReconnectWhenInterrupted && this.MaxTryTimesWhenInterrupted != 0)
            _ = Task.Factory.StartNew(() => this.DoReconnectWhenInterrupted().GetAwaiter(), TaskCreationOptions.LongRunning);
        return true;
    }

    /// <summary>
    /// 设置是否使用发送队列,false则原样发送
    /// 不使用队列(默认),发送则按顺序等待之前的发送,依次发送到服务器.弊端是:如果发送时消息大量堆积会导致内存暴涨
    /// </summary>
    public bool UseSendQueue { get; set; }
    /// <summary>
    /// 是否挂起发送队里
    /// </summary>
    public bool SuspendSendQueue { get; set; }

    /// <summary>
    /// 开启长线程发送任务
    /// </summary>
    /// <param name="token">取消处理操作的令牌。</param>
    protected void StartSend(CancellationToken token = default)
    {
        // Byte and string queues drain on separate threads, so ordering holds within each queue
        // but not between them.
        Task.Factory.StartNew(() =>
        {
            try
            {
                this.DoTask_SendQueue(token).Wait(token);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log4netHelper.WriteException(ex);
            }
        }, TaskCreationOptions.LongRunning);
        Task.Factory.StartNew(() =>
        {
            try
            {
                this.DoTask_SendMsgQueue(token).Wait(token);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log4netHelper.WriteException(ex);
            }
        }, TaskCreationOptions.LongRunning);
    }
    /// <summary>
    /// 执行发送数据队列
    /// </summary>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    protected virtual async Task DoTask_SendQueue(CancellationToken token = default)
    {
        try
        {
            // Waits with no timeout, checking every 40 ms, until connected, not suspended and
            // non-empty; the loop ends when the wait reports false.
            while (await TaskHelper.WaitUntil(token, () => this.Connected && !this.SuspendSendQueue && this.SendQueue?.Count > 0, -1, 40))//等待连接上
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    // Peek then dequeue only after a successful send keeps a failed item at the
                    // head to be retried.
                    if (!this.SendQueue.TryPeek(out IList<byte>? data))
                        continue;
                    // A failed send also triggers CloseAsync through Send, so the item waits for
                    // the next connection.
                    if (await Send(data, token))
                        this.SendQueue.TryDequeue(out _);
                    data = null;
                }
                catch (TaskCanceledException) { throw; }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex) { log4netHelper.WriteException(ex); }
            }
        }
        catch (Exception ex) { log4netHelper.WriteException(ex); }
    }
    /// <summary>
    /// 执行发送消息队列
    /// </summary>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    protected virtual async Task DoTask_SendMsgQueue(CancellationToken token = default)
    {
        try
        {
            // Same wait as the byte queue, polled every 40 ms with no timeout.
            while (await TaskHelper.WaitUntil(token, () => this.Connected && !this.SuspendSendQueue && this.SendMsgQueue?.Count > 0, -1, 40))//等待连接上
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    // The message stays queued until Send succeeds, so failures are retried rather
                    // than dropped.
                    if (!this.SendMsgQueue.TryPeek(out string? msg))
                        continue;
                    if (await Send(msg, token))
                        this.SendMsgQueue.TryDequeue(out _);
                    msg = null;
                }
                catch (TaskCanceledException) { throw; }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex) { log4netHelper.WriteException(ex); }
            }
        }
        catch (Exception ex) { log4netHelper.WriteException(ex); }
    }
    /// <summary>
    /// 入队（如果启用了UseSendQueue则使用队列发送,否则直接发送,会阻塞线程直至发送成功）
    /// </summary>
    /// <param name="data">发送的数据</param>
    public void Enqueue(IList<byte> data)
    {
        if (this.UseSendQueue)
        {
            this.SendQueue.Enqueue(data);
        }
        else
        {
            // Without the queue the caller's thread blocks until the send finishes; a failed send
            // returns without retrying.
            this.Send(data).Wait();
        }
    }
    /// <summary>
    /// 入队（如果启用了UseSendQueue则使用队列发送,否则直接发送,会阻塞线程直至发送成功）
    /// </summary>
    /// <param name="msg">发送的消息</param>
    public void Enqueue(string msg)
    {
        if (this.UseSendQueue)
        {
            this.SendMsgQueue.Enqueue(msg);
        }
        else
        {
            // Blocks the caller until the direct send completes; the result is discarded.
            this.Send(msg).Wait();
        }
    }
    /// <summary>
    /// 异步执行发送数据(会立刻执行,不入队,所以最好在确保连接成功后调用)
    /// </summary>
    /// <param name="data">发送的数据</param>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    public async Task<bool> Send(IList<byte> data, CancellationToken token = default)
    {
        this.OnBeforeSend(data);
        bool rtn = await DoTask_Send(data, token);

        this.OnAfterSend(data, rtn);
        if (!rtn)
        {
            // Any failed send closes the connection as a forced close, which then reconnects
            // while ReconnectWhenInterrupted is on.
            this.CloseAsync("发送数据失败,关闭连接");
        }
        return rtn;
    }

    /// <summary>
    /// 异步执行发送消息(会立刻执行,不入队,所以最好在确保连接成功后调用)
    /// </summary>
    /// <param name="msg">发送的消息</param>
    /// <param name="token">取消处理操作的令牌。</param>
    /// <returns></returns>
    public async Task<bool> Send(string msg, CancellationToken token = default)
    {
        this.OnBeforeSendMsg(msg);
        bool rtn = await DoTask_Send(msg, token);

        this.OnAfterSendMsg(msg, rtn);
        if (!rtn)
        {
            // A failed message send closes the connection the same way as a failed data send.
            this.CloseAsync("发送消息失败,关闭连接");
        }
        return rtn;
    }
    /// <summary>
    /// 在发送数据前
    /// </summary>
    public event Action<PersistentClient, IList<byte>>? BeforeSend;
    /// <summary>
    /// 触发BeforeSend事件是否成功
    /// </summary>
    /// <param name="e"></param>
    protected void FireBeforeSend(IList<byte> e)
    {
        BeforeSend?.Invoke(this, e);
    }
    /// <summary>
    /// 在发送数据前
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnBeforeSend(IList<byte> e)
    {
        this.FireBeforeSend(e);
    }

    /// <summary>
    /// 在发送数据后
    /// </summary>
    public event Action<PersistentClient, IList<byte>, bool>? AfterSend;
    /// <summary>
    /// 触发AfterSend事件
    /// </summary>
    /// <param name="data"></param>
    /// <param name="success"></param>
    protected void FireAfterSend(IList<byte> data, bool success)
    {
        AfterSend?.Invoke(this, data, success);
    }
    /// <summary>
    /// 在发送数据后
    /// </summary>
    /// <param name="data"></param>
    /// <param name="success"></param>
    protected virtual void OnAfterSend(IList<byte> data, bool success)
    {
        this.FireAfterSend(data, success);
    }

    /// <summary>
    /// 在发送消息前
    /// </summary>
    public event Action<PersistentClient, string>? BeforeSendMsg;
    /// <summary>
    /// 触发BeforeSendMsg事件
    /// </summary>
    /// <param name="e"></param>
    protected void FireBeforeSendMsg(string e)
    {
        BeforeSendMsg?.Invoke(this, e);
    }
    /// <summary>
    /// 在发送消息前
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnBeforeSendMsg(string e)
    {
        this.FireBeforeSendMsg(e);
    }

    /// <summary>
    /// 在发送消息后
    /// </summary>
    public event Action<PersistentClient, string, bool>? AfterSendMsg;
    /// <summary>
    /// 触发AfterSendMsg事件
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="success"></param>
    protected void FireAfterSendMsg(string msg, bool success)
    {
        AfterSendMsg?.Invoke(this, msg, success);
    }
    /// <summary>
    /// 在发送消息后
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="success"></param>
    protected virtual void OnAfterSendMsg(string msg, bool success)
    {
        this.FireAfterSendMsg(msg, success);
    }
    /// <summary>
    /// 开启长线程接收任务
    /// </summary>
    /// <param name="token">取消处理操作的令牌。</param>
    protected void StartReceive(CancellationToken token = default)
    {
        Task.Factory.StartNew(() =>
        {
            try
            {
                this.DoTask_Receive(token).Wait(token);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log4netHelper.WriteException(ex);
            }
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// 在接收消息后
    /// </summary>
    public event Action<PersistentClient, string>? AfterReceiveMsg;
    /// <summary>
    /// 触发AfterReceiveMsg事件
    /// </summary>
    /// <param name="msg"></param>
    protected void FireAfterReceiveMsg(string msg)
    {
        AfterReceiveMsg?.Invoke(this, msg);
    }
    /// <summary>
    /// 在接收消息后
    /// </summary>
    /// <param name="msg"></param>
    protected virtual void OnAfterReceiveMsg(string msg)
    {
        // Any received message counts as activity and postpones the idle timeout.
        this.LastActiveTime = DateTime.Now;//活跃时间                  
        this.FireAfterReceiveMsg(msg);
    }
    /// <summary>
    /// 在接收数据后
    /// </summary>
    public event Action<PersistentClient, IList<byte>>? AfterReceiveData;
    /// <summary>
    /// 触发AfterReceiveData事件
    /// </summary>
    /// <param name="s"></param>
    protected void FireAfterReceiveData(IList<byte> s)
    {
        AfterReceiveData?.Invoke(this, s);
    }
    /// <summary>
    /// 在接收数据后
    /// </summary>
    /// <param name="s"></param>
    protected virtual void OnAfterReceiveData(IList<byte> s)
    {
        // Received data resets the idle timer just like a message.
        this.LastActiveTime = DateTime.Now;//活跃时间                        
        this.FireAfterReceiveData(s);
    }
    /// <summary>
    /// 上次活跃时间(包括:收发消息、收发心跳、活跃状态)
    /// </summary>
    public DateTime LastActiveTime { get; protected set; }
    /// <summary>
    /// 获取是否应该关闭当前连接(用于发送心跳消息等检测)
    /// </summary>
    public bool ShouldClose
    {
        get
        {
            // Read from configuration on every call, in seconds; a missing or non-numeric value
            // throws.
            double timeout_Idle = double.Parse(Configs.Instance.AppConfig.Get("PersistentClient:Timeout_Idle").Result);
            // For example with 30 seconds idle and last activity at 10:00:00, this is true after
            // 10:00:30.
            return LastActiveTime.AddSeconds(timeout_Idle) < DateTime.Now;
        }
    }

    /// <summary>
    /// 心跳消息 提供函数
    /// </summary>
    public Func<string>? Provider_HeartBeatMsg { get; set; }
    /// <summary>
    /// 心跳数据 提供函数
    /// </summary>
    public Func<IList<byte>>? Provider_HeartBeatData { get; set; }

    /// <summary>
    /// 连接因不可抗拒因素中断时,是否进行重连,默认是:true
    /// </summary>
    public bool ReconnectWhenInterrupted { get; set; }

    /// <summary>
    /// 连接因不可抗拒因素中断时,最大重连次数,默认是: -1
    /// </summary>
    public int MaxTryTimesWhenInterrupted { get; set; }
    /// <summary>
    /// 此连接在连接因不可抗拒因素中断时重连周期会用到的等待取消事件(Token)
    /// </summary>
    public CancellationTokenSource CTS_ReconnectWhenInterrupted { get; set; }

    /// <summary>
    /// 设置任务取消令牌，用于异步开启长线程心跳任务
    /// </summary>
    /// <param name="token">取消处理操作的令牌。</param>
    protected void StartHeartBeat(CancellationToken token = default)
    {
        // Interval is read once per connection in seconds; parse failure throws before the
        // heartbeat thread starts.
        double interval_HeartBeat = double.Parse(Configs.Instance.AppConfig.Get("PersistentClient:Interval_HeartBeat").Result);
        Task.Factory.StartNew(() =>
        {
            try
            {
                this.DoTask_HeartBeat(interval_HeartBeat, token).Wait(token);
            }
            catch (Exception ex)
            {
                // Cancellation exceptions are logged here too, unlike the other worker threads.
                log4netHelper.WriteException(ex);
            }
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// 执行任务 发送心跳数据
    /// </summary>
    /// <param name="interval">发送心跳数据的间隔(单位:秒),默认是: 6 秒</param>
    /// <param name="token">取消处理操作的令牌。</param>
    public async Task DoTask_HeartBeat(double interval = 6, CancellationToken token = default)
    {
        while (true)//不停的检测是否断开连接，如果断开了就重新连接
        {
            try
            {
                token.ThrowIfCancellationRequested();

                // Disconnection or idle timeout ends this heartbeat; a reconnect cycle, if
                // enabled, replaces it.
                if (!this.Connected || this.ShouldClose)//连接断开
                {
                    log4netHelper.WriteLog(Level.Error, "检测到断线");
                    this.OnAfterHeartBeatTimeout();//触发在检测心跳超时后ing 事件

                    // 0 disables reconnects; otherwise the cycle tries MaxTryTimesWhenInterrupted
                    // times.
                    if (this.ReconnectWhenInterrupted && this.MaxTryTimesWhenInterrupted != 0)
                        await Task.Factory.StartNew(() => this.DoReconnectWhenInterrupted().GetAwaiter(), TaskCreationOptions.LongRunning);
                    break;
                }

                // A heartbeat is sent only when nothing was active for interval seconds; a sent
                // heartbeat counts as activity.
                if (this.LastActiveTime.AddSeconds(interval) <= DateTime.Now)
                {
                    bool sent = false;
                    // Blank messages and empty data count as no heartbeat.
                    string? ls_msg = this.Provider_HeartBeatMsg?.Invoke();
                    if (!string.IsNullOrWhiteSpace(ls_msg))
                    {
                        await this.Send(ls_msg, token);
                        sent = true;
                    }

                    IList<byte>? lo_Data = this.Provider_HeartBeatData?.Invoke();
                    if (lo_Data?.Count > 0)
                    {
                        await this.Send(lo_Data, token);
                        sent = true;
                    }

                    // With no heartbeat provider the connection is closed once it has been quiet
                    // for interval seconds.
                    if (!sent)
                    {
                        this.CloseAsync("心跳检测超时,明确关闭一下。");  //一定不能用wait要不会死锁
                    }
                    else
                    {
                        this.LastActiveTime = DateTime.Now;//活跃时间
                    }
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                log4netHelper.WriteException(ex);
            }
            // Polls every 200 ms; cancellation during the delay throws out of the loop.
            await Task.Delay(200, token);//每隔200毫秒检查一次，否则一直循环会搞死cpu 
        }
    }

    /// <summary>
    /// 在检测心跳超时后ing
    /// </summary>
    public event Action? AfterHeartBeatTimeout;
    /// <summary>
    /// 触发AfterHeartBeatTimeout事件
    /// </summary>
    protected void FireAfterHeartBeatTimeout()
    {
        AfterHeartBeatTimeout?.Invoke();
    }
    /// <summary>
    /// 在检测心跳超时后ing
    /// </summary>
    protected virtual void OnAfterHeartBeatTimeout()
    {
        this.FireAfterHeartBeatTimeout();
    }
    /// <summary>
    /// 重连任务
    /// </summary>
    protected virtual async Task DoReconnectWhenInterrupted()
    {
        // A fresh source replaces the one Connect or DoTask_Close may have cancelled, so this
        // cycle can be stopped on its own; it is made before the delay, so a close or connect
        // during the delay stops this cycle too.
        this.CTS_ReconnectWhenInterrupted = new();
        var token = this.CTS_ReconnectWhenInterrupted.Token;
        // The short delay lets the close started by the failing heartbeat begin before
        // reconnecting.
        await Task.Delay(200);
        log4netHelper.WriteLog(Level.Info, $"开始重连,最大重连次数[{MaxTryTimesWhenInterrupted}]");
        await Task.Factory.StartNew(() => this.TryConnect(this.MaxTryTimesWhenInterrupted, token).Result, TaskCreationOptions.LongRunning);
    }
}
