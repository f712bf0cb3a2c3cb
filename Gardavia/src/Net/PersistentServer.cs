using log4net.Core;

namespace Gardavia.Net
{
    /// <summary>
    /// 持久化服务端连接客户端 (连接本服务器的其中一个客户端)
    /// </summary>
    public abstract class PersistentServer : IDisposable
    {
        /// <summary>
        /// 绑定客户端事件
        /// </summary>
        public abstract void BindClientEvents();
        /// <summary>
        /// 解绑客户端事件
        /// </summary>
        public abstract void UnBindClientEvents();
        /// <summary>
        /// 获取是否已经连接
        /// </summary>
        public abstract bool Connected { get; }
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
        /// 异步执行发送消息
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
        /// To detect redundant calls
        /// </summary>
        protected bool disposedValue;
        /// <summary>
        /// 持久化服务端监听连接客户端 (连接本服务器的其中一个客户端) 构造函数
        /// </summary>
        /// <param name="client">tcp客户端</param>
        protected PersistentServer(object client)
        {
            // Each accepted connection gets a new id at construction; it cannot be changed later.
            SessionID = Guid.NewGuid();
            Client = client;
            // CTS_Work is meant to carry the token for this connection's receive and heartbeat
            // tasks; cancelling it stops them.
            CTS_Work = new();

            // Empty until a close records its reason.
            CloseReason = string.Empty;
            // Activity starts at construction so ShouldClose in derived classes measures idle time
            // from acceptance.
            this.LastActiveTime = DateTime.Now;
        }
        /// <summary>
        /// 此会话的id标识
        /// </summary>
        public Guid SessionID { get; }
        /// <summary>
        /// 客户端实例
        /// </summary>
        public object Client { get; }
        /// <summary>
        /// 任务取消令牌源
        /// </summary>
        public CancellationTokenSource CTS_Work { get; set; }
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose does nothing, so client events are unbound only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only events are unbound here; the client itself is closed by CloseClient,
                    // not by Dispose.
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
            // Derived finalizers are skipped after explicit disposal.
            GC.SuppressFinalize(this);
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
        /// 在关闭连接前的事件
        /// </summary>
        public event Action<PersistentServer, string>? BeforeClose;
        /// <summary>
        /// 触发BeforeClose事件
        /// </summary>
        /// <param name="reason"></param>
        protected void FireBeforeClose(string reason)
        {
            BeforeClose?.Invoke(this, reason);
        }
        /// <summary>
        /// 在关闭连接前执行
        /// </summary>
        /// <param name="reason"></param>
        protected virtual void OnBeforeClose(string reason)
        {
            // Cancelling before the event stops the worker tasks before BeforeClose handlers run.
            this.CTS_Work.Cancel();
            this.FireBeforeClose(reason);
        }
        /// <summary>
        /// 在关闭连接后
        /// </summary>
        public event Action<PersistentServer, string>? AfterClose;
        /// <summary>
        /// 触发AfterClose事件
        /// </summary>
        /// <param name="reason"></param>
        protected void FireAfterClose(string reason)
        {
            AfterClose?.Invoke(this, reason);
        }
        /// <summary>
        /// 在关闭连接后
        /// </summary>
        /// <param name="reason"></param>
        protected virtual void OnAfterClose(string reason)
        {
            log4netHelper.WriteLog(Level.Trace, "连接已关闭:" + reason);
            this.FireAfterClose(reason);
        }

        /// <summary>
        /// 异步执行关闭连接
        /// </summary>
        /// <param name="reason">关闭原因</param>
        /// <param name="bySelf">是否自己关闭的,主动断开的连接（这种情况一般是不需要重新连接的）。默认是被迫关闭</param>
        public void CloseAsync(string reason, bool bySelf = true)
        {
            // Unlike the client, the default here is a self-initiated close.
            IsCloseBySelf = bySelf;

            // Runs on the caller's thread; the rest of the close runs on a background thread.
            OnBeforeClose(reason);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // AfterClose fires only when the close task returns true.
                    if (DoTask_Close(reason).Result)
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
        /// 异步执行关闭连接
        /// </summary>
        /// <param name="reason">关闭原因</param>
        /// <returns></returns>
        protected virtual async Task<bool> DoTask_Close(string reason)
        {
            this.CloseReason = reason;
            // CTS_Work was already cancelled in OnBeforeClose; cancelling again is harmless, and
            // CloseClient is not called in this base implementation.
            await this.CTS_Work.CancelAsync();
            return true;
        }

        /// <summary>
        /// 异步执行发送数据(会立刻执行,不入队,所以最好在确保连接成功后调用)
        /// </summary>
        /// <param name="data">发送的数据</param>
        /// <param name="token">取消令牌</param>
        /// <returns></returns>
        public async Task<bool> Send(IList<byte> data, CancellationToken token = default)
        {
            this.OnBeforeSend(data);
            bool rtn = await DoTask_Send(data, token);
            this.OnAfterSend(data, rtn);
            if (!rtn)
            {
                // A failed send closes the connection and marks it self-closed, since servers do
                // not reconnect.
                this.CloseAsync("发送数据失败,关闭连接", true);
            }
            return rtn;
        }

        /// <summary>
        /// 异步执行发送消息(会立刻执行,不入队,所以最好在确保连接成功后调用)
        /// </summary>
        /// <param name="msg">发送的消息</param>
        /// <param name="token">取消令牌</param>
        /// <returns></returns>
        public async Task<bool> Send(string msg, CancellationToken token = default)
        {
            this.OnBeforeSendMsg(msg);
            bool rtn = await DoTask_Send(msg, token);
            this.OnAfterSendMsg(msg, rtn);
            if (!rtn)
            {
                // A failed message send closes the same way as failed data.
                this.CloseAsync("发送消息失败,关闭连接", true);
            }
            return rtn;
        }
        /// <summary>
        /// 在发送数据前的事件
        /// </summary>
        public event Action<PersistentServer, IList<byte>>? BeforeSend;
        /// <summary>
        /// 触发BeforeSend事件
        /// </summary>
        /// <param name="data"></param>
        protected void FireBeforeSend(IList<byte> data)
        {
            BeforeSend?.Invoke(this, data);
        }
        /// <summary>
        /// 在发送数据前
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnBeforeSend(IList<byte> data)
        {
            this.FireBeforeSend(data);
        }

        /// <summary>
        /// 在发送数据后的事件
        /// </summary>
        public event Action<PersistentServer, IList<byte>, bool>? AfterSend;
        /// <summary> 执行AfterSend事件
        /// 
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
        /// 在发送消息前的事件
        /// </summary>
        public event Action<PersistentServer, string>? BeforeSendMsg;
        /// <summary>
        /// 触发FireBeforeSendMsg事件
        /// </summary> 
        /// <param name="msg"></param>
        protected void FireBeforeSendMsg(string msg)
        {
            BeforeSendMsg?.Invoke(this, msg);
        }
        /// <summary>
        /// 在发送消息前
        /// </summary> 
        /// <param name="msg"></param>
        protected virtual void OnBeforeSendMsg(string msg)
        {
            this.FireBeforeSendMsg(msg);
        }

        /// <summary>
        /// 在发送消息后
        /// </summary>
        public event Action<PersistentServer, string, bool>? AfterSendMsg;
        /// <summary>
        /// 在发送消息后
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
        /// 异步开启长线程接收任务
        /// </summary>
        /// <param name="token">任务取消令牌</param>
        public void StartReceive(CancellationToken token = default)
        {
            // Long-running thread because the receive loop is waited on synchronously.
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
        public event Action<PersistentServer, string>? AfterReceiveMsg;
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
            // Received messages keep the connection from being treated as idle.
            this.LastActiveTime = DateTime.Now;//活跃时间            
            this.FireAfterReceiveMsg(msg);
        }
        /// <summary>
        /// 在接收数据后
        /// </summary>
        public event Action<PersistentServer, IList<byte>>? AfterReceiveData;
        /// <summary>
        /// 触发AfterReceiveData事件
        /// </summary>
        /// <param name="data"></param>
        protected void FireAfterReceiveData(IList<byte> data)
        {
            AfterReceiveData?.Invoke(this, data);
        }
        /// <summary>
        /// 在接收数据后
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnAfterReceiveData(IList<byte> data)
        {
            // Received data counts as activity too.
            this.LastActiveTime = DateTime.Now;//活跃时间             
            this.FireAfterReceiveData(data);
        }
        /// <summary>
        /// 上次活跃时间(包括:收发消息、收发心跳)
        /// </summary>
        public DateTime LastActiveTime { get; protected set; }
        /// <summary>
        /// 获取是否应该关闭当前连接(用于发送心跳消息等检测)
        /// </summary>
        public abstract bool ShouldClose { get; }
        /// <summary>
        /// 异步开启长线程心跳任务
        /// </summary>
        /// <param name="token">任务取消令牌</param>
        public void StartHeartBeat(CancellationToken token = default)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Checks every 500 ms; this loop only detects disconnection and sends no
                    // heartbeat.
                    this.DoTask_HeartBeat(500, token).Wait(token);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    log4netHelper.WriteException(ex);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 执行心跳任务
        /// </summary>
        /// <param name="interval">检测连接状态的时间间隔（单位：毫秒）</param>
        /// <param name="token">任务取消令牌</param>
        public async Task DoTask_HeartBeat(int interval = 500, CancellationToken token = default)
        {
            while (true)//不断检测连接是否断开，如果断开了就关闭
            {
                try
                {
                    token.ThrowIfCancellationRequested();
                    // When the connection is gone or idle, the event fires once and the loop
                    // exits; closing is left to handlers.
                    if (!this.Connected || this.ShouldClose)//连接断开
                    {
                        this.OnAfterHeartBeatTimeout();
                        break;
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

                // Cancellation during the delay ends the task with OperationCanceledException,
                // which the caller does not log.
                await Task.Delay(interval, token);//每隔interval毫秒检查一次，否则一直循环会搞死cpu 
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
            FireAfterHeartBeatTimeout();
        }

    }
}
