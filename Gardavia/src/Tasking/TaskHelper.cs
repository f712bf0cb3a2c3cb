/*
 * Provides polling and retry loops for asynchronous code. WaitUntil checks a condition on a
 * dedicated long-running thread and races it against a separate timeout task, ending both through
 * private linked token sources. DoCycle, WhileDo and DoUntil repeat caller callbacks with a fixed
 * pause between rounds. They stop on a callback result, on an elapsed-time limit from IsTimeout,
 * or when the caller's CancellationTokenSource is cancelled. Every callback they run goes through
 * TryTask, TryFunc or TryAction, which swallow TaskCanceledException and log other exceptions, so
 * a failing or null callback reads as false (default(T)) rather than throwing.
 */
using log4net.Core;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Gardavia.Tasking
{
    /// <summary>
    /// Holds static members only; the generic TaskHelper&lt;T&gt; below supplies the
    /// value-returning wrappers that these loops use to read bool results.
    /// </summary>
    public class TaskHelper
    {
        /// <summary>
        /// 等待 CancellationToken 取消或指定条件完成
        /// </summary>
        /// <param name="condition">指定的条件</param>
        /// <param name="timeout">等待条件完成的时间，小于等于零将一直等待直到满足指定的条件或任务被取消</param>
        /// <param name="interval">检测指定的条件结果的时间间隔（毫秒）</param>
        /// <returns>true：指定条件被满足，false：Task被 CancellationToken 取消或等待的超时</returns>
        public static async Task<bool> WaitUntil(
            CancellationToken cancellationToken, 
            Func<bool> condition, 
            int timeout = Timeout.Infinite, 
            int interval = 40)
        {
            CancellationTokenSource cts_Wait = new CancellationTokenSource();
            // cts_WaitLinked joins the caller's token with a private source, so the finally block can stop
            // waitTask before it starts even when the caller never cancels.
            CancellationTokenSource cts_WaitLinked = CancellationTokenSource.CreateLinkedTokenSource(cts_Wait.Token, cancellationToken);
            // The timeout pair mirrors the wait pair. Once the condition wins or the caller
            // cancels, the timeout thread's WaitOne is cut short instead of sleeping out the full
            // timeout.
            CancellationTokenSource cts_Timeout = new CancellationTokenSource();
            CancellationTokenSource cts_TimeoutLinked = CancellationTokenSource.CreateLinkedTokenSource(cts_Timeout.Token, cancellationToken);
            // The loop itself watches cts_WaitLinked, so it ends as soon as the caller cancels or the wait
            // has ended, and no token is given to the Task constructor, whose Start would throw.
            var waitTask = new Task<bool>(() =>
            {
                // condition runs on waitTask's thread, not on the caller's context. It is checked
                // before the first wait, so an already-true condition returns true at once, and
                // after that about every interval milliseconds. Example: with interval 40 and a
                // condition that turns true after 100 ms, the checks fall near 0, 40, 80 and 120
                // ms, and the fourth returns true. An exception from condition faults waitTask and
                // is rethrown by the await below, unless timeoutTask has already won.
                while (!condition())
                {
                    // The wait blocks a thread, which is why LongRunning is used. The thread
                    // does not go back to the shared pool while the loop waits.
                    if (cts_WaitLinked.Token.WaitHandle.WaitOne(interval)) return false;
                }
                return true;
            }, TaskCreationOptions.LongRunning);

            // timeoutTask's result is ignored; only which task finishes first matters to WhenAny
            // below.
            var timeoutTask = new Task<bool>(() =>
            {
                if (timeout <= 0) return false;
                // Cancelling cts_TimeoutLinked cuts the wait short; the result no longer matters then.
                cts_TimeoutLinked.Token.WaitHandle.WaitOne(timeout);
                return true;
            }, TaskCreationOptions.LongRunning);

            try
            {
                // Tasks built with the constructor are cold. Start schedules waitTask, and
                // LongRunning makes the default scheduler give it its own thread.
                waitTask.Start();

                if (timeout <= 0)
                {
                    // With no timeout, this await lasts until condition() is true or the caller
                    // cancels.
                    return await waitTask;
                }
                else
                {
                    // Timeout example: timeout 500 and interval 40 allow about twelve or thirteen
                    // condition checks before timeoutTask completes and WhenAny returns it.
                    timeoutTask.Start();
                    // If the caller cancels while the condition is still false, both linked tokens
                    // fire. waitTask returns false from its WaitOne, and timeoutTask returns once
                    // its WaitOne is cut short, so whichever task WhenAny reports, the method
                    // returns false.
                    if (timeoutTask == await Task.WhenAny(waitTask, timeoutTask))
                    {
                        //超时
                        return false;
                    }
                    else
                    {
                        //waitTask完成
                        return await waitTask;
                    }
                }
            }
            finally
            {
                // Cancelling here ends both waits. The token sources are never disposed.
                await cts_Wait.CancelAsync();
                // Together with the cancel above, this stops a waitTask that is still polling
                // after the timeout won, so condition is not evaluated after false has been
                // returned. It also releases a timeoutTask that is still sleeping after the
                // condition won.
                await cts_Timeout.CancelAsync();
            }
        }


        /// <summary>
        /// 等待 CancellationToken 取消或指定条件完成（条件完成前失败判定）
        /// </summary>
        /// <param name="premise">满足指定条件的前提</param>
        /// <param name="condition">指定的条件</param>
        /// <param name="timeout">等待条件完成的时间，小于等于零将一直等待直到满足指定的条件或任务被取消</param>
        /// <param name="interval">检测指定的条件结果的时间间隔（毫秒）</param>
        /// <returns>true：指定条件被满足，false：Task被 CancellationToken 取消或等待的超时</returns>
        public static async Task<bool> WaitUntil(
            CancellationToken cancellationToken, 
            Func<bool> premise, 
            Func<bool> condition, 
            int timeout = Timeout.Infinite, 
            int interval = 40)
        {
            // Uses the same token wiring and timeout race as the overload above; the only
            // difference is the premise check inside the polling loop.
            CancellationTokenSource cts_Wait = new CancellationTokenSource();
            CancellationTokenSource cts_WaitLinked = CancellationTokenSource.CreateLinkedTokenSource(cts_Wait.Token, cancellationToken);
            CancellationTokenSource cts_Timeout = new CancellationTokenSource();
            CancellationTokenSource cts_TimeoutLinked = CancellationTokenSource.CreateLinkedTokenSource(cts_Timeout.Token, cancellationToken);
            var waitTask = new Task<bool>(() =>
            {
                // condition is tested before premise in each round, so when both hold the result
                // is true, and premise is consulted only while condition is still false. Example:
                // if condition is false and premise is false on the first check, the method
                // returns false at once, without waiting for interval or timeout.
                while (!condition())
                {
                    // An exception from premise faults waitTask just as one from condition does,
                    // and the await below rethrows it, since neither delegate is wrapped in
                    // TryFunc here.
                    if (!premise())
                    {
                        return false;
                    }

                    // Cancellation, whether from the caller or from the finally block, makes
                    // WaitOne return true and ends the loop with false.
                    if (cts_WaitLinked.Token.WaitHandle.WaitOne(interval)) return false;
                }
                return true;
            }, TaskCreationOptions.LongRunning);

            var timeoutTask = new Task<bool>(() =>
            {
                if (timeout <= 0) return false;
                cts_TimeoutLinked.Token.WaitHandle.WaitOne(timeout);
                return true;
            }, TaskCreationOptions.LongRunning);

            try
            {
                waitTask.Start();

                if (timeout <= 0)
                {
                    // With no timeout, the only ways out are condition turning true, premise
                    // turning false, or the caller's token being cancelled.
                    return await waitTask;
                }
                else
                {
                    timeoutTask.Start();
                    // A waitTask that ended early because premise failed wins WhenAny, and its
                    // false is returned through await waitTask.
                    if (timeoutTask == await Task.WhenAny(waitTask, timeoutTask))
                    {
                        //超时
                        return false;
                    }
                    else
                    {
                        //waitTask完成
                        return await waitTask;
                    }
                }
            }
            finally
            {
                await cts_Wait.CancelAsync();
                await cts_Timeout.CancelAsync();
            }
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeTask">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleTask">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyTask">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<Task<bool>> beforeTask, Func<Task<bool>> cycleTask, Func<Task> finallyTask = null, int Timeout = 0, int Interval = 40)
        {
            // The whole body runs inside TryTask, so cancellation during Task.Delay, which throws
            // TaskCanceledException, ends the method quietly instead of faulting the returned
            // task.
            await TryTask(async () =>
            {
                // TokenSource is read once for its token. A null TokenSource throws here, TryTask
                // logs the exception, and because this happens before the try, finallyTask does
                // not run.
                var token = TokenSource.Token;
                try
                {
                    // Returning here still runs the finally block, so finallyTask runs even when
                    // the work was cancelled before it started.
                    if (token.IsCancellationRequested) return;

                    // Only a true from beforeTask skips the loop. A null, throwing or cancelled
                    // beforeTask yields false through TryTask, so the loop then runs as if it had
                    // returned false.
                    var beforeCancle = await TaskHelper<bool>.TryTask(beforeTask);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        // The time limit starts here, after beforeTask, so time spent in
                        // beforeTask does not count against Timeout.
                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = await TaskHelper<bool>.TryTask(cycleTask);
                            // A true from cycleTask ends the loop; a false, an exception or a null
                            // cycleTask all read as false, and the loop goes on.
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            // IsTimeout is always false for Timeout 0, the default here, so the
                            // loop then runs until cycleTask returns true or the token is
                            // cancelled. Example: Timeout 200, Interval 40 and a quick cycleTask
                            // that always returns false give about five or six rounds before this
                            // break.
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    // finallyTask runs through TryTask, so an exception in it is logged and does
                    // not replace how the loop ended. It runs after a normal end, a timeout, an
                    // early return, and cancellation during the delay.
                    await TryTask(finallyTask);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeTask">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleTask">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyAction">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<Task<bool>> beforeTask, Func<Task<bool>> cycleTask, Action finallyAction = null, int Timeout = 0, int Interval = 40)
        {
            // Identical to the overload above, except that finallyAction is a synchronous Action
            // run through TryAction.
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    var beforeCancle = await TaskHelper<bool>.TryTask(beforeTask);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = await TaskHelper<bool>.TryTask(cycleTask);
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    // finallyAction is invoked on whatever thread the loop resumed on after its
                    // last await; a null finallyAction is skipped.
                    TryAction(finallyAction);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeTask">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleFunc">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyTask">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<Task<bool>> beforeTask, Func<bool> cycleFunc, Func<Task> finallyTask = null, int Timeout = 0, int Interval = 40)
        {
            // Follows the same flow as the first overload, but cycleFunc is synchronous and runs
            // through TryFunc. Each round therefore blocks the current thread for as long as
            // cycleFunc runs, and only Task.Delay yields between rounds.
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    var beforeCancle = await TaskHelper<bool>.TryTask(beforeTask);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = TaskHelper<bool>.TryFunc(cycleFunc);
                            // An exception from cycleFunc is logged and reads as false, so a
                            // cycleFunc that always throws keeps the loop going until Timeout or
                            // cancellation.
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    await TryTask(finallyTask);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeTask">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleFunc">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyAction">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<Task<bool>> beforeTask, Func<bool> cycleFunc, Action finallyAction = null, int Timeout = 0, int Interval = 40)
        {
            // Both cycleFunc and finallyAction are synchronous in this overload; beforeTask is
            // still awaited.
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    var beforeCancle = await TaskHelper<bool>.TryTask(beforeTask);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = TaskHelper<bool>.TryFunc(cycleFunc);
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    TryAction(finallyAction);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeFunc">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleTask">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyTask">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<bool> beforeFunc, Func<Task<bool>> cycleTask, Func<Task> finallyTask = null, int Timeout = 0, int Interval = 40)
        {
            // Here beforeFunc is synchronous and cycleTask is asynchronous; the rest matches the
            // first overload.
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    // No await has happened yet at this point, so beforeFunc runs synchronously
                    // within the caller's call to DoCycle and finishes before the method first
                    // yields.
                    var beforeCancle = TaskHelper<bool>.TryFunc(beforeFunc);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = await TaskHelper<bool>.TryTask(cycleTask);
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    await TryTask(finallyTask);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeFunc">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleTask">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyAction">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<bool> beforeFunc, Func<Task<bool>> cycleTask, Action finallyAction = null, int Timeout = 0, int Interval = 40)
        {
            // Combines a synchronous beforeFunc and an asynchronous cycleTask with a synchronous
            // finallyAction; the loop and cancellation rules are unchanged.
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    var beforeCancle = TaskHelper<bool>.TryFunc(beforeFunc);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = await TaskHelper<bool>.TryTask(cycleTask);
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    TryAction(finallyAction);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeFunc">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleFunc">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyTask">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<bool> beforeFunc, Func<bool> cycleFunc, Func<Task> finallyTask = null, int Timeout = 0, int Interval = 40)
        {
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    var beforeCancle = TaskHelper<bool>.TryFunc(beforeFunc);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        // With both beforeFunc and cycleFunc synchronous, Task.Delay is the only
                        // yielding point in each round. With Interval 0, Task.Delay returns an
                        // already completed task, so the whole loop runs on the caller's thread
                        // without yielding.
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = TaskHelper<bool>.TryFunc(cycleFunc);
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    await TryTask(finallyTask);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="beforeFunc">先执行判断前置执行条件未Fasle后再执行判断停止条件和doTask</param>
        /// <param name="cycleFunc">循环执行的函数，返回true停止循环</param>
        /// <param name="finallyAction">工作停止后，最后执行的函数</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（每次执行过程失败都等待次时间）</param>
        /// <returns></returns>
        public static async Task DoCycle(CancellationTokenSource TokenSource, Func<bool> beforeFunc, Func<bool> cycleFunc, Action finallyAction = null, int Timeout = 0, int Interval = 40)
        {
            // This overload is fully synchronous apart from Task.Delay; finallyAction runs through
            // TryAction once the loop ends or is cancelled.
            await TryTask(async () =>
            {
                var token = TokenSource.Token;
                try
                {
                    if (token.IsCancellationRequested) return;

                    var beforeCancle = TaskHelper<bool>.TryFunc(beforeFunc);
                    if (!beforeCancle)
                    {
                        if (token.IsCancellationRequested) return;

                        DateTime beginTime = DateTime.Now;
                        while (true)
                        {
                            //执行判断函数
                            bool cycleCancle = TaskHelper<bool>.TryFunc(cycleFunc);
                            if (cycleCancle)
                            {
                                break;
                            }

                            //是否达到超时判定
                            bool isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                            if (isTimeout)
                            {
                                break;
                            }

                            //等待间隔
                            await Task.Delay(Interval, token);
                        }
                    }
                }
                finally
                {
                    TryAction(finallyAction);
                }
            });
        }

        /// <summary>
        /// 实现循环工作逻辑
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="stopCondition">任务退出条件</param>
        /// <param name="doTask">真正要处理的逻辑</param>
        /// <param name="success">任务成功后，执行的函数</param>
        /// <param name="fail">任务结束后返回是否成功，失败处理逻辑</param>
        /// <param name="knit">doTask任务返回success忽略任务，true循环doTask不会有间隔等待，false循环doTask有间隔等待</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（doTask每次执行过程失败都等待次时间）</param>
        /// <returns>stopCondition结束工作返回true或false(stopCondition搜索完毕返回false)</returns>
        public static async Task<bool> WhileDo(CancellationTokenSource TokenSource, Func<Task<bool>> stopCondition, Func<Task<bool>> doTask, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int Interval = 40)
        {
            // Returns the result of TaskHelper<bool>.TryTask, so any exception escaping the loop,
            // including TaskCanceledException from Task.Delay, becomes false and skips both
            // success and fail.
            return await TaskHelper<bool>.TryTask(async () =>
            {
                var token = TokenSource.Token;
                // An already cancelled token returns false before stopCondition is first
                // evaluated, and neither success nor fail runs.
                if (token.IsCancellationRequested) return false;
                bool isTimeout = false;
                // The timer starts before the first stopCondition call. Example: Timeout 2000,
                // Interval 40 and a quick doTask that returns true give roughly fifty rounds
                // before IsTimeout turns true.
                DateTime beginTime = DateTime.Now;
                bool isSuccess;
                // stopCondition is checked before each doTask, so if it already holds, doTask
                // never runs and success is called straight away. A throwing or null stopCondition
                // reads as false.
                while (!(isSuccess = await TaskHelper<bool>.TryTask(stopCondition)))
                {
                    if (token.IsCancellationRequested) return false;
                    // doTask's result does not end the loop; together with knit, it only decides
                    // whether the delay is skipped.
                    bool doSuccess = await TaskHelper<bool>.TryTask(doTask);
                    // The timeout is checked after doTask; stopCondition is checked once more
                    // then, so a doTask that meets the condition in the last round still succeeds.
                    isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                    if (isTimeout) { isSuccess = await TaskHelper<bool>.TryTask(stopCondition); break; }
                    // With knit true, a failed doTask is retried with no pause, so a doTask that
                    // fails at once makes rounds run back to back until stopCondition, timeout or
                    // cancellation. A successful doTask always waits Interval first.
                    if (!doSuccess && knit) continue;
                    await Task.Delay(Interval, token);
                }
                // A cancellation seen after the loop wins over a true stopCondition: the method
                // returns false and runs neither callback.
                if (token.IsCancellationRequested) return false;
                if (isSuccess)
                {
                    // success runs through TryTask, so if it fails, the failure is logged and the
                    // method still returns true.
                    await TryTask(success);
                }
                else
                {
                    // The loop can end with isSuccess false only through the timeout break, so
                    // fail is called with true. With Timeout at 0 or below, fail is never reached.
                    TaskHelper<bool>.TryAction(fail, isTimeout);
                }
                return isSuccess;
            });
        }

        /// <summary>
        /// 实现循环工作逻辑
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="stopCondition">任务退出条件</param>
        /// <param name="doTask">真正要处理的逻辑</param>
        /// <param name="success">任务成功后，执行的函数</param>
        /// <param name="fail">任务结束后返回是否成功，失败处理逻辑</param>
        /// <param name="knit">doTask任务返回success忽略任务，true循环doTask不会有间隔等待，false循环doTask有间隔等待</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（doTask每次执行过程失败都等待次时间）</param>
        /// <returns>stopCondition结束工作返回true或false(stopCondition搜索完毕返回false)</returns>
        public static async Task<bool> WhileDo(CancellationTokenSource TokenSource, Func<bool> stopCondition, Func<Task<bool>> doTask, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int Interval = 40)
        {
            // Runs the same loop as the previous overload, with stopCondition evaluated
            // synchronously through TryFunc; doTask is still awaited each round.
            return await TaskHelper<bool>.TryTask(async () =>
            {
                var token = TokenSource.Token;
                if (token.IsCancellationRequested) return false;
                bool isTimeout = false;
                DateTime beginTime = DateTime.Now;
                bool isSuccess;
                while (!(isSuccess = TaskHelper<bool>.TryFunc(stopCondition)))
                {
                    if (token.IsCancellationRequested) return false;
                    bool doSuccess = await TaskHelper<bool>.TryTask(doTask);
                    isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                    // On timeout, the synchronous stopCondition gets one last check before the
                    // break, as in the asynchronous version.
                    if (isTimeout) { isSuccess = TaskHelper<bool>.TryFunc(stopCondition); break; }
                    if (!doSuccess && knit) continue;
                    await Task.Delay(Interval, token);
                }
                if (token.IsCancellationRequested) return false;
                if (isSuccess)
                {
                    await TryTask(success);
                }
                else
                {
                    TaskHelper<bool>.TryAction(fail, isTimeout);
                }
                return isSuccess;
            });
        }

        /// <summary>
        /// 实现循环工作逻辑
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="stopCondition">任务退出条件</param>
        /// <param name="doFunc">真正要处理的逻辑</param>
        /// <param name="success">任务成功后，执行的函数</param>
        /// <param name="fail">任务结束后返回是否成功，失败处理逻辑</param>
        /// <param name="knit">doTask任务返回success忽略任务，true循环doTask不会有间隔等待，false循环doTask有间隔等待</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（doTask每次执行过程失败都等待次时间）</param>
        /// <returns>stopCondition结束工作返回true或false(stopCondition搜索完毕返回false)</returns>
        public static async Task<bool> WhileDo(CancellationTokenSource TokenSource, Func<bool> stopCondition, Func<bool> doFunc, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int Interval = 40)
        {
            // Both callbacks are synchronous here. As with DoCycle, Interval 0 with knit false
            // leaves Task.Delay already completed, so the loop never yields.
            return await TaskHelper<bool>.TryTask(async () =>
            {
                var token = TokenSource.Token;
                if (token.IsCancellationRequested) return false;
                bool isTimeout = false;
                DateTime beginTime = DateTime.Now;
                bool isSuccess;
                while (!(isSuccess = TaskHelper<bool>.TryFunc(stopCondition)))
                {
                    if (token.IsCancellationRequested) return false;
                    // doFunc blocks the running thread while it runs, and that time counts toward
                    // Timeout, since IsTimeout is checked right after it.
                    bool doSuccess = TaskHelper<bool>.TryFunc(doFunc);
                    isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                    if (isTimeout) { isSuccess = TaskHelper<bool>.TryFunc(stopCondition); break; }
                    if (!doSuccess && knit) continue;
                    await Task.Delay(Interval, token);
                }
                if (token.IsCancellationRequested) return false;
                if (isSuccess)
                {
                    await TryTask(success);
                }
                else
                {
                    TaskHelper<bool>.TryAction(fail, isTimeout);
                }
                return isSuccess;
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（只有当stopCondition到达预期条件时才会退出doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="doTask">真正要处理的逻辑</param>
        /// <param name="stopCondition">任务退出条件</param>
        /// <param name="success">任务成功后，执行的函数</param>
        /// <param name="fail">任务结束后返回是否成功，失败处理逻辑</param>
        /// <param name="knit">doTask任务返回success忽略任务，true循环doTask不会有间隔等待，false循环doTask有间隔等待</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（doTask每次执行过程失败都等待次时间）</param>
        /// <returns>stopCondition结束工作返回true或false(stopCondition搜索完毕返回false)</returns>
        public static async Task<bool> DoUntil(CancellationTokenSource TokenSource, Func<Task<bool>> doTask, Func<Task<bool>> stopCondition, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int Interval = 40)
        {
            // Unlike WhileDo, doTask runs first and stopCondition is checked after it, so doTask
            // runs at least once unless the token is already cancelled.
            return await TaskHelper<bool>.TryTask(async () =>
            {
                var token = TokenSource.Token;
                // No cancellation check comes before the start time is taken; the check at the top
                // of the first round covers an already-cancelled token.
                DateTime beginTime = DateTime.Now;
                bool isSuccess;
                bool isTimeout;
                while (true)
                {
                    if (token.IsCancellationRequested) return false;
                    bool doSuccess = await TaskHelper<bool>.TryTask(doTask);
                    // Elapsed time is measured before stopCondition runs. When the limit passes in
                    // the same round that stopCondition becomes true, success still wins, because
                    // isSuccess is tested together with isTimeout.
                    isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                    // This second check sits between doTask and stopCondition, so a cancel during
                    // doTask returns false without evaluating stopCondition.
                    if (token.IsCancellationRequested) return false;
                    isSuccess = await TaskHelper<bool>.TryTask(stopCondition);
                    // Example: Timeout 2000, Interval 40 and a doTask that takes 800 ms. Rounds
                    // end near 800, 1640 and 2480 ms, and the third round's timeout check breaks
                    // the loop unless stopCondition is true by then.
                    if (isSuccess || isTimeout)
                    {
                        break;
                    }
                    if (!doSuccess && knit)
                    {
                        continue;
                    }
                    else
                    {
                        await Task.Delay(Interval, token);
                        continue;
                    }
                }
                // This check can only catch a cancel that arrived during stopCondition, since the
                // loop body checked the token just before it.
                if (token.IsCancellationRequested) return false;
                if (isSuccess)
                {
                    await TryTask(success);
                }
                else
                {
                    // fail is reached only after the timeout break with isSuccess false, so it
                    // receives true. With Timeout at 0 or below, the loop has no such exit and
                    // fail never runs.
                    TaskHelper<bool>.TryAction(fail, isTimeout);
                }
                return isSuccess;
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（只有当stopCondition到达预期条件时才会退出doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="doTask">真正要处理的逻辑</param>
        /// <param name="stopCondition">任务退出条件</param>
        /// <param name="success">任务成功后，执行的函数</param>
        /// <param name="fail">任务结束后返回是否成功，失败处理逻辑</param>
        /// <param name="knit">doTask任务返回success忽略任务，true循环doTask不会有间隔等待，false循环doTask有间隔等待</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（doTask每次执行过程失败都等待次时间）</param>
        /// <returns>stopCondition结束工作返回true或false(stopCondition搜索完毕返回false)</returns>
        public static async Task<bool> DoUntil(CancellationTokenSource TokenSource, Func<Task<bool>> doTask, Func<bool> stopCondition, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int Interval = 40)
        {
            // Keeps the same order as the asynchronous DoUntil, with stopCondition evaluated
            // synchronously through TryFunc after each awaited doTask.
            return await TaskHelper<bool>.TryTask(async () =>
            {
                var token = TokenSource.Token;
                DateTime beginTime = DateTime.Now;
                bool isSuccess;
                bool isTimeout;
                while (true)
                {
                    if (token.IsCancellationRequested) return false;
                    bool doSuccess = await TaskHelper<bool>.TryTask(doTask);
                    isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                    if (token.IsCancellationRequested) return false;
                    // A throwing stopCondition is logged and reads as false, so the loop keeps
                    // going until the timeout.
                    isSuccess = TaskHelper<bool>.TryFunc(stopCondition);
                    if (isSuccess || isTimeout)
                    {
                        break;
                    }
                    if (!doSuccess && knit)
                    {
                        continue;
                    }
                    else
                    {
                        await Task.Delay(Interval, token);
                        continue;
                    }
                }
                if (token.IsCancellationRequested) return false;
                if (isSuccess)
                {
                    await TryTask(success);
                }
                else
                {
                    TaskHelper<bool>.TryAction(fail, isTimeout);
                }
                return isSuccess;
            });
        }

        /// <summary>
        /// 实现循环工作逻辑（只有当stopCondition到达预期条件时才会退出doTask）
        /// </summary>
        /// <param name="TokenSource">取消控制</param>
        /// <param name="doFunc">真正要处理的逻辑</param>
        /// <param name="stopCondition">任务退出条件</param>
        /// <param name="success">任务成功后，执行的函数</param>
        /// <param name="fail">任务结束后返回是否成功，失败处理逻辑</param>
        /// <param name="knit">doTask任务返回success忽略任务，true循环doTask不会有间隔等待，false循环doTask有间隔等待</param>
        /// <param name="Timeout">超时时间2000毫秒默认</param>
        /// <param name="Interval">间隔时间40毫秒默认（doTask每次执行过程失败都等待次时间）</param>
        /// <returns>stopCondition结束工作返回true或false(stopCondition搜索完毕返回false)</returns>
        public static async Task<bool> DoUntil(CancellationTokenSource TokenSource, Func<bool> doFunc, Func<bool> stopCondition, Func<Task> success = null, Action<bool> fail = null, bool knit = false, int Timeout = 2000, int Interval = 40)
        {
            // Fully synchronous variant: each round runs doFunc, then stopCondition, then
            // Task.Delay, unless knit skips the delay after a failed doFunc.
            return await TaskHelper<bool>.TryTask(async () =>
            {
                var token = TokenSource.Token;
                DateTime beginTime = DateTime.Now;
                bool isSuccess;
                bool isTimeout;
                while (true)
                {
                    if (token.IsCancellationRequested) return false;
                    bool doSuccess = TaskHelper<bool>.TryFunc(doFunc);
                    isTimeout = IsTimeout(beginTime, DateTime.Now, Timeout);
                    if (token.IsCancellationRequested) return false;
                    isSuccess = TaskHelper<bool>.TryFunc(stopCondition);
                    if (isSuccess || isTimeout)
                    {
                        break;
                    }
                    if (!doSuccess && knit)
                    {
                        continue;
                    }
                    else
                    {
                        // This is the only await in the loop. Cancelling the token while it waits
                        // throws TaskCanceledException, which the outer TryTask turns into a false
                        // result without calling success or fail.
                        await Task.Delay(Interval, token);
                        continue;
                    }
                }
                if (token.IsCancellationRequested) return false;
                if (isSuccess)
                {
                    await TryTask(success);
                }
                else
                {
                    TaskHelper<bool>.TryAction(fail, isTimeout);
                }
                return isSuccess;
            });
        }


        /// <summary>
        /// Elapsed-time test shared by all the loops; a Timeout of zero or less disables the limit.
        /// Example: with dtNow 2000 ms after beginTime and Timeout 2000, the elapsed 2000 ms is
        /// &gt;= 2000, so the result is true. Both times come from DateTime.Now, so a change to the
        /// local clock shifts the measured elapsed time.
        /// </summary>
        private static bool IsTimeout(DateTime beginTime, DateTime dtNow, int Timeout)
        {
            return Timeout > 0 && (dtNow - beginTime).TotalMilliseconds >= Timeout;
        }
        /// <summary>
        /// task添加异常处理
        /// </summary>
        /// <param name="doTask"></param>
        /// <returns></returns>
        public static async Task TryTask(Func<Task> doTask)
        {
            // A null doTask does nothing. TaskCanceledException is dropped silently, but a base
            // OperationCanceledException, as thrown by
            // CancellationToken.ThrowIfCancellationRequested, falls to the general catch and is
            // logged as an error.
            try
            {
                if (doTask != null)
                {
                    await doTask();
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The logging call is started and only its awaiter is fetched, so this method
                // returns without waiting for the log write, and a failure inside that write is
                // not seen here.
                log4netHelper.LogToRollingFileAsync(Level.Error, ex, null).GetAwaiter();
            }
        }
        /// <summary>
        /// action添加异常处理
        /// </summary>
        /// <param name="doAction"></param>
        /// <returns></returns>
        public static void TryAction(Action doAction)
        {
            // Handles a synchronous Action the same way TryTask handles a task: null is skipped,
            // cancellation is silent, and anything else is logged and swallowed.
            try
            {
                doAction?.Invoke();
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                log4netHelper.LogToRollingFileAsync(Level.Error, ex, null).GetAwaiter();
            }
        }
    }

    /// <summary>
    /// Generic counterparts used for the loops' bool callbacks. Each returns default(T) when the
    /// delegate is null, is cancelled or throws, so for T = bool a failure looks the same as a
    /// genuine false.
    /// </summary>
    public class TaskHelper<T>
    {
        /// <summary>
        /// task添加异常处理
        /// </summary>
        /// <param name="doTask"></param>
        /// <returns></returns>
        public static async Task<T> TryTask(Func<Task<T>> doTask)
        {
            try
            {
                if (doTask != null)
                {
                    // Awaiting inside the try lets exceptions from the returned task be caught
                    // here, not only those thrown by the delegate call itself.
                    return await doTask.Invoke();
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                log4netHelper.LogToRollingFileAsync(Level.Error, ex, null).GetAwaiter();
            }
            // Reached for a null delegate and on both caught-exception paths; the successful path
            // returns from inside the try.
            return default(T);
        }
        /// <summary>
        /// func添加异常处理
        /// </summary>
        /// <param name="doFunc"></param>
        /// <returns></returns>
        public static T TryFunc(Func<T> doFunc)
        {
            // Synchronous mirror of TryTask: doFunc's result is returned as is, and a null
            // delegate, cancellation or any other exception yields default(T).
            try
            {
                if (doFunc != null)
                {
                    return doFunc.Invoke();
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                log4netHelper.LogToRollingFileAsync(Level.Error, ex, null).GetAwaiter();
            }
            return default(T);
        }
        /// <summary>
        /// action添加异常处理
        /// </summary>
        /// <param name="doAction"></param>
        /// <returns></returns>
        public static void TryAction(Action<T> doAction, T param)
        {
            // param is passed straight to doAction; the loops use this to hand isTimeout to their
            // fail callback.
            try
            {
                doAction?.Invoke(param);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception ex)
            {
                log4netHelper.LogToRollingFileAsync(Level.Error, ex, null).GetAwaiter();
            }
        }
    }
}
