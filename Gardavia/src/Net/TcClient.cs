/*
 * Runs the persistent-client contract over a TCP socket taken from the provider's object.
 * Connecting blocks on BeginConnect until the attempt ends. Sending writes bytes, or the UTF-8
 * bytes of a string, to the network stream and stamps LastActiveTime. Receiving polls for
 * available bytes and passes a copy of each read to OnAfterReceiveData. Send failures are logged
 * and reported as false, while receive errors are logged and the loop keeps going.
 */
using Gardavia.Net.JsonParams;
using Gardavia.Tasking;
using System.Net.Sockets;
using System.Text.Json;

namespace Gardavia.Net;

public class TcClient : PersistentClient
{
    public TcClient(Func<object?> provider_NewClient) : base(provider_NewClient)
    {
    }

    /// <summary>
    /// Null when Client is not a TcpClient; later members dereference it with ! and so rely on it
    /// being one.
    /// </summary>
    public TcpClient? TcpClient => Client as TcpClient;

    protected override void BindClientEvents()
    {
    }

    protected override void UnBindClientEvents()
    {
    }
    public override bool Connected => TcpClient is{ Connected: true };

    protected override async Task DoTask_Connect(CancellationToken token = default)
    {
        IAsyncResult? result = null;
        try
        {
            result = TcpClient!.BeginConnect(Server, Port, null, null);
            // Blocks the calling thread until the connect attempt completes or fails.
            result.AsyncWaitHandle.WaitOne();
        }
        catch (Exception ex)
        {
            log4netHelper.WriteException(ex);
        }
        finally
        {
            if (result != null)
            {
                // A failed connect is raised by EndConnect here, outside the catch, so it reaches
                // the caller instead of being logged.
                TcpClient!.EndConnect(result);
            }
        }

        // A zero delay completes at once, but it throws if the token is already cancelled.
        await Task.Delay(0, token);
    }

    protected override void CloseClient()
    {
        TcpClient?.Close();
    }

    protected override async Task<bool> DoTask_Send(IList<byte> data, CancellationToken token = default)
    {
        try
        {
            token.ThrowIfCancellationRequested();

            if (!Connected)
            {
                throw new SocketException((int)SocketError.SocketError, "与服务器的连接已断开！");
            }

            var stream = TcpClient!.GetStream();
            // True only when the stream exists and cannot write.
            if (!stream?.CanWrite == true)
            {
                throw new SocketException((int)SocketError.AccessDenied, "与服务器的连接不可发送数据！");
            }

            await stream.WriteAsync(data.ToArray().AsMemory(0, data.Count), token);
            await stream.FlushAsync(token);

            LastActiveTime = DateTime.Now;
            return true;
        }
        catch (Exception ex)
        {
            log4netHelper.WriteException(ex, "发送数据时异常!");
            return false;
        }          
    }


    /// <summary>
    /// String messages are sent as their UTF-8 bytes.
    /// </summary>
    protected override Task<bool> DoTask_Send(string msg, CancellationToken token = default)
    {
        return DoTask_Send(System.Text.Encoding.UTF8.GetBytes(msg), token);
    }

    protected override async Task DoTask_Receive(CancellationToken token = default)
    {
        try
        {
            while (await TaskHelper
                .WaitUntil(token, () => TcpClient is{ Connected: true, Available: > 0 }, -1, 40))
            {
                try
                {
                    token.ThrowIfCancellationRequested();

                    var stream = TcpClient!.GetStream();
                    if (!stream?.CanRead == true)
                    {
                        continue;
                    }

                    var buffer = new byte[TcpClient.ReceiveBufferSize];
                    var len = await stream.ReadAsync(buffer.AsMemory(0, TcpClient.ReceiveBufferSize), token);
                    if (len <= 0)
                    {
                        continue;
                    }

                    // The copy has the exact read length, so a 12-byte read into an 8192-byte
                    // buffer hands on a 12-byte array.
                    var data = new byte[len];
                    Array.Copy(buffer, data, len);
                    OnAfterReceiveData(data);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation leaves the loop and is then logged by the outer catch.
                    throw;
                }
                catch (Exception ex)
                {
                    log4netHelper.WriteException(ex, "接收服务端数据");
                }
            }
        }
        catch (Exception ex)
        {
            log4netHelper.WriteException(ex);
        }
    }
}
