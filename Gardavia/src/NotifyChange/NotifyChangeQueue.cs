/*
 * Extends Queue<T> so that Clear, Enqueue and Dequeue called through this type raise a cancellable
 * ListChanging event and then a ListChanged event, both sharing one args object. Each operation
 * first builds the args with the affected items, asks the handlers whether to cancel, and only
 * then changes the base queue. Because these methods hide the base members, calls made through a
 * Queue<T> reference raise no events.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Gardavia.NotifyChange;

/// <summary>
/// 可实时通知集合变更的队列
/// </summary>
/// <typeparam name="T"></typeparam>
public class NotifyChangeQueue<T> : Queue<T>
{
    #region ListChanging 修改事件

    /// <summary>
    /// 当要变更之前发生
    /// </summary>
    public event Func<NotifyChangeQueueEventArgs<T>, Boolean>? ListChanging;
    /// <summary>  
    /// 引发 OnListChanging 事件。  
    /// </summary>  
    protected virtual Boolean OnListChanging(NotifyChangeQueueEventArgs<T> e)
    {
        return FireListChanging(e);
    }
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public Boolean FireListChanging(NotifyChangeQueueEventArgs<T> e)
    {
        // With no subscribers, the change proceeds. Otherwise the result is e.Cancel after all
        // handlers have run; their return values are ignored.
        if (null == ListChanging) return false;

        ListChanging(e);
        return e.Cancel;
    }

    #endregion

    #region ListChanged 变更事件

    /// <summary>
    /// 当发生变更之后发生
    /// </summary>
    public event Action<NotifyChangeQueueEventArgs<T>>? ListChanged;
    /// <summary>  
    /// 引发 OnListChanged 事件。  
    /// </summary>  
    protected virtual void OnListChanged(NotifyChangeQueueEventArgs<T> e)
    {
        FireListChanged(e);
    }
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public void FireListChanged(NotifyChangeQueueEventArgs<T> e)
    {
        ListChanged?.Invoke(e);
    }

    #endregion

    #region 对公开方法的处理

    /// <inheritdoc/>
    public new void Clear()
    {
        var arg = new NotifyChangeQueueEventArgs<T>(this) { ChangeType = System.ComponentModel.ListChangedType.Reset };
        // The snapshot lists the items from head to tail, with indexes starting at 0 at the head.
        arg.Deleted.AddRange(this.ToList().Select((x, i) => new ListItemChanged<T> { Index = i, Value = x }));
        if (OnListChanging(arg)) return;
        base.Clear();
        OnListChanged(arg);
    }
    /// <inheritdoc/>
    public new void Enqueue(T item)
    {
        var arg = new NotifyChangeQueueEventArgs<T>(this) { ChangeType = System.ComponentModel.ListChangedType.ItemAdded };
        // The new item's index is the current Count, which is its position at the tail. For
        // example, 2 queued items give index 2.
        arg.Inserted.Add(new ListItemChanged<T> { Index = Count, Value = item });
        if (OnListChanging(arg)) return;
        base.Enqueue(item);
        OnListChanged(arg);
    }
    /// <inheritdoc/>
    public new T? Dequeue()
    {
        // An empty queue returns default instead of throwing. A cancelled dequeue also returns
        // default, so the caller cannot tell either case from a dequeued default value.
        if (Count == 0) return default;
        var arg = new NotifyChangeQueueEventArgs<T>(this) { ChangeType = System.ComponentModel.ListChangedType.ItemDeleted };
        // The head item is only peeked until the handlers agree, and the recorded item carries no
        // index.
        var result = Peek();
        arg.Deleted.Add(new ListItemChanged<T> { Value = result });
        if (OnListChanging(arg)) return default;
        base.Dequeue();
        OnListChanged(arg);
        return result;
    }

    #endregion
}

/// <summary>
/// 可实时通知集合变更的队列的变更事件参数
/// </summary>
public class NotifyChangeQueueEventArgs<T> : EventArgs
{
    /// <param name="lst"></param>
    public NotifyChangeQueueEventArgs(NotifyChangeQueue<T> lst)
    {
        Queue = lst;
        Deleted = new();
        Inserted = new();
    }

    /// <summary>
    /// 关联的队列
    /// </summary>
    public NotifyChangeQueue<T> Queue { get; }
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
