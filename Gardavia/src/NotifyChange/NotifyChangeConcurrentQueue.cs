using System.Collections.Concurrent;
using System.ComponentModel;

namespace Gardavia.NotifyChange;

/// <summary>
/// 可实时通知集合变更的队列
/// </summary>
/// <typeparam name="T"></typeparam>
public class NotifyChangeConcurrentQueue<T> : ConcurrentQueue<T>
{
    #region ListChanging 修改事件

    /// <summary>
    /// 当要变更之前发生
    /// </summary>
    public event Func<NotifyChangeConcurrentQueueEventArgs<T>, Boolean>? ListChanging;
    /// <summary>  
    /// 引发 OnListChanging 事件。  
    /// </summary>  
    protected virtual Boolean OnListChanging(NotifyChangeConcurrentQueueEventArgs<T> e)
    {
        // Derived queues can override this to veto a change before any handler runs; returning
        // true cancels it.
        return FireListChanging(e);
    }
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public Boolean FireListChanging(NotifyChangeConcurrentQueueEventArgs<T> e)
    {
        // With no handler attached nothing can cancel, so every change goes ahead.
        if (null == ListChanging) return false;

        ListChanging(e);
        // Every subscriber sees the same args object, so only the Cancel value left after the last
        // handler counts.
        return e.Cancel;
    }

    #endregion

    #region ListChanged 变更事件

    /// <summary>
    /// 当发生变更之后发生
    /// </summary>
    public event Action<NotifyChangeConcurrentQueueEventArgs<T>>? ListChanged;
    /// <summary>  
    /// 引发 OnListChanged 事件。  
    /// </summary>  
    protected virtual void OnListChanged(NotifyChangeConcurrentQueueEventArgs<T> e)
    {
        FireListChanged(e);
    }
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public void FireListChanged(NotifyChangeConcurrentQueueEventArgs<T> e)
    {
        ListChanged?.Invoke(e);
    }

    #endregion

    #region 对公开方法的处理

    /// <inheritdoc/>
    public new void Clear()
    {
        var arg = new NotifyChangeConcurrentQueueEventArgs<T>(this) { ChangeType = System.ComponentModel.ListChangedType.Reset };
        // The snapshot is taken before any handler runs, so handlers see every item with its
        // position from the head at 0.
        arg.Deleted.AddRange(this.ToList().Select((x,i)=>new ListItemChanged<T> { Index=i,Value = x }));
        // A cancelled reset leaves the queue untouched and raises no after-change event.
        if (OnListChanging(arg)) return;
        base.Clear();
        OnListChanged(arg);
    }
    /// <inheritdoc/>
    public new void Enqueue(T item)
    {
        var arg = new NotifyChangeConcurrentQueueEventArgs<T>(this) { ChangeType = System.ComponentModel.ListChangedType.ItemAdded };
        // Count is read before the enqueue, so the index is where the item will land; another
        // thread enqueuing meanwhile can shift it.
        arg.Inserted.Add(new ListItemChanged<T> { Index=Count, Value = item });
        if (OnListChanging(arg)) return;
        base.Enqueue(item);
        OnListChanged(arg);
    }
    /// <inheritdoc/>
    public new bool TryDequeue(out T result)
    {
        // The peek and the dequeue run under one lock, so another TryDequeue cannot take the
        // peeked item in between and the events report the item that is removed.
        lock (DequeueLock_m)
        {
            // Peeking first lets handlers see the item before removal; an empty queue returns
            // false without raising either event.
            if (!TryPeek(out result)) return false;
            var arg = new NotifyChangeConcurrentQueueEventArgs<T>(this) { ChangeType = System.ComponentModel.ListChangedType.ItemDeleted };
            // No index is recorded because a dequeued item is always taken from the head.
            arg.Deleted.Add(new ListItemChanged<T> {Value=result });
            if (OnListChanging(arg)) return false;
            if (!base.TryDequeue(out result)) return false;
            OnListChanged(arg);
            return true;
        }
    }

    private readonly object DequeueLock_m = new();

    #endregion
}

/// <summary>
/// 可实时通知集合变更的队列的变更事件参数
/// </summary>
public class NotifyChangeConcurrentQueueEventArgs<T> : EventArgs
{
    /// <param name="lst"></param>
    public NotifyChangeConcurrentQueueEventArgs(NotifyChangeConcurrentQueue<T> lst)
    {
        ConcurrentQueue = lst;
        Deleted = new();
        Inserted = new();
    }

    /// <summary>
    /// 关联的队列
    /// </summary>
    public NotifyChangeConcurrentQueue<T> ConcurrentQueue { get; }
    /// <summary>
    /// 变更的类型
    /// </summary>
    public ListChangedType ChangeType { get; set; }
    /// <summary>
    /// 在触发变更之前的事件中设置此值为 true，将会取消本次操作，否则继续操作。
    /// </summary>
    public bool Cancel { get; set; }
    /// <summary>
    /// 要删除的项
    /// </summary>
    public List<ListItemChanged<T>> Deleted { get; }
    /// <summary>
    /// 要插入的项
    /// </summary>
    public List<ListItemChanged<T>> Inserted { get; }
}
