namespace Gardavia.Tasking;

/// <summary>
/// Background loop: BeforeCycleWork once, CycleSubWork every interval until TokenSource is
/// cancelled, FinallyCycleWork at the end. Subclasses override those three.
/// </summary>
public class CycleTask
{
    /// <summary>
    /// 任务名
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The source is never replaced here, so after Stop a later Start hands StartNew a cancelled
    /// token and the loop does not run again.
    /// </summary>
    public CancellationTokenSource TokenSource { get; set; } = new();

    /// <summary>
    /// 是否挂起
    /// </summary>
    public bool IsSuspend { get; set; }

    /// <summary>
    /// Suspending only skips CycleSubWork; the loop keeps waking every interval and still reacts to
    /// Stop.
    /// </summary>
    public virtual void Suspend()
    {
        IsSuspend = true;
    }

    public virtual void Resume()
    {
        IsSuspend = false;
    }

    /// <summary>
    /// 定时循环工作
    /// </summary>
    protected async Task CycleWork(int interval = 40)
    {
        await TaskHelper.TryTask(async () =>
        {
            try
            {
                bool before = await TaskHelper<bool>.TryTask(BeforeCycleWork);
                BeforeCycleWorkCompleted?.Invoke(this, before);
                // The event fires before this check; when false the loop is skipped but
                // FinallyCycleWork still runs.
                if (!before)
                {
                    return;
                }

                var token = TokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    if (!IsSuspend)
                    {
                        await TaskHelper.TryTask(CycleSubWork);
                    }
                    // The delay starts after the work ends, so a round takes work time plus
                    // interval (40 ms by default). On cancellation the delay throws and the loop
                    // leaves through finally.
                    await Task.Delay(interval, token);
                }
            }
            finally
            {
                await TaskHelper.TryTask(FinallyCycleWork);
            }
        });
    }
    /// <summary>
    /// 第一个子循环体方法,需在子类中重写
    /// </summary>
    protected virtual async Task<bool> BeforeCycleWork()
    {
        // The default returns true, so the base class loops doing nothing.
        await Task.Delay(1);
        return true;
    }
    /// <summary>
    /// 第一个子循环体执行完成后、第二个子循环体执行前
    /// </summary>
    public event EventHandler<bool> BeforeCycleWorkCompleted;

    /// <summary>
    /// 第二个子循环体方法,需在子类中重写
    /// </summary>
    protected virtual async Task CycleSubWork()
    {
        await Task.Delay(1);
    }

    /// <summary>
    /// 第三个子循环体方法,需在子类中重写
    /// </summary>
    protected virtual async Task FinallyCycleWork()
    {
        await Task.Delay(1);
    }

    public Task CTask { get; private set; }

    ///  <summary>
    /// 启动
    ///  </summary>
    ///  <param name="creationOptions">如设置为LongRunning,则为独立线程</param>
public virtual Task Start(TaskCreationOptions creationOptions = TaskCreationOptions.AttachedToParent)
    {
        // A new loop starts only when none exists or the previous task has completed.
        if (CTask == null || CTask.IsCompleted)
        {
            // With an async delegate, StartNew's task completes once CycleWork hands back its own
            // task; Unwrap gives the task of the loop itself, which CTask holds until the loop ends.
            CTask = Task.Factory.StartNew(() => this.CycleWork(), TokenSource.Token, creationOptions, TaskScheduler.Default).Unwrap();
        }
        return CTask;
    }
    /// <summary>
    /// 主动停止任务(非强制停止)
    /// </summary>
    public virtual void Stop()
    {
        // Cooperative: a running CycleSubWork finishes first, and the loop exits at its next token
        // check or delay.
        if (!TokenSource.IsCancellationRequested)
        {
            TokenSource.Cancel();
        }
    }

    /// <summary>
    /// 启动先执行一次【停止函数】<br/>
    /// 为否-》启动并执行【执行函数】直到真<br/>
    /// 为真-》执行【成功函数】-》退出
    /// </summary>
    /// <returns>停止函数是否为真,用于检测执行超时后是否正常退出</returns>
    public async Task<bool> WhileDo(Func<Task<bool>> stopTask, Func<Task<bool>> doTask, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int interval = 40)
        => await TaskHelper.WhileDo(TokenSource, stopTask, doTask, success, fail, knit, Timeout, interval);
    /// <summary>      
    /// <inheritdoc  cref="WhileDo(Func{Task{bool}}, Func{Task{bool}}, Func{Task}, Action{bool}, bool, int, int)"/>    
    /// </summary>
    public async Task<bool> WhileDo(Func<bool> stopFunc, Func<Task<bool>> doTask, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int interval = 40)
        => await TaskHelper.WhileDo(TokenSource, stopFunc, doTask, success, fail, knit, Timeout, interval);
    /// <summary>      
    /// <inheritdoc  cref="WhileDo(Func{Task{bool}}, Func{Task{bool}}, Func{Task}, Action{bool}, bool, int, int)"/>    
    /// </summary>
    public async Task<bool> WhileDo(Func<bool> stopFunc, Func<bool> doFunc, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int interval = 40)
        => await TaskHelper.WhileDo(TokenSource, stopFunc, doFunc, success, fail, knit, Timeout, interval);

    /// <summary>      
    /// 启动先执行一次【执行函数】<br/>
    /// 为否-》退出并返回【失败函数】<br/>
    /// 为真-》判断【停止函数】<br/>
    /// -》为否-》继续执行【停止函数】<br/>
    /// -》为真-》执行【成功函数】-》退出
    /// </summary>
    /// <param name="knit">血亲关系,上线任务被中止后,下线任务不再继续</param>
    public async Task<bool> DoUntil(
        Func<Task<bool>> doTask,
        Func<Task<bool>> stopTask,
        Func<Task> success = null,
        Action<bool> fail = null, bool knit = false, int Timeout = 2000, int interval = 40)
    {
        return await TaskHelper.DoUntil(TokenSource, doTask, stopTask, success, fail, knit, Timeout, interval);
    }
    /// <summary>      
    /// <inheritdoc  cref="DoUntil(Func{Task{bool}}, Func{Task{bool}}, Func{Task}, Action{bool}, bool, int, int)"/>    
    /// </summary>
    public async Task<bool> DoUntil(
        Func<Task<bool>> doTask,
        Func<bool> stopFunc,
        Func<Task> success = null,
        Action<bool> fail = null, bool knit = false, int Timeout = 2000, int interval = 40)
    {
        return await TaskHelper.DoUntil(TokenSource, doTask, stopFunc, success, fail, knit, Timeout, interval);
    }

    /// <summary>      
    /// <inheritdoc  cref="DoUntil(Func{Task{bool}}, Func{Task{bool}}, Func{Task}, Action{bool}, bool, int, int)"/>    
    /// </summary>
    public async Task<bool> DoUntil(
        Func<bool> doFunc,
        Func<bool> stopFunc,
        Func<Task> success = null,
        Action<bool> fail = null, bool knit = false, int Timeout = 2000, int interval = 40)
    {
        return await TaskHelper.DoUntil(TokenSource, doFunc, stopFunc, success, fail, knit, Timeout, interval);
    }
}
