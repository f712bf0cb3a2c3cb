/*
 * Extends List<T> so that writes made through this type raise a cancellable ListChanging event
 * before the change and a ListChanged event after it. Both events share one args object holding
 * the Deleted and Inserted items with their indexes. Add, Insert and Remove go through AddRange,
 * InsertRange and RemoveRange, so every path raises the same pair of events. Calls made through a
 * List<T> reference bind to the base members, because these methods hide them rather than override
 * them.
 */
using Gardavia.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Gardavia.NotifyChange;

/// <summary>
/// 可实时通知集合变更的集合
/// </summary>
/// <typeparam name="T"></typeparam>
public class NotifyChangeList<T> : List<T>
{
    #region ListChanging 修改事件

    /// <summary>
    /// 当要变更之前发生
    /// </summary>
    public event Func<NotifyChangeListEventArgs<T>, Boolean>? ListChanging;
    /// <summary>  
    /// 引发 OnListChanging 事件。  
    /// </summary>  
    protected virtual Boolean OnListChanging(NotifyChangeListEventArgs<T> e) 
    { 
        return FireListChanging(e);
    }  
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public Boolean FireListChanging(NotifyChangeListEventArgs<T> e) 
    {
        // With no subscribers, the change goes ahead. Otherwise every handler runs, the handlers'
        // own return values are ignored, and only e.Cancel decides.
        if (null == ListChanging) return false;

        ListChanging(e);
        return e.Cancel;
    }                  

    #endregion

    #region ListChanged 变更事件

    /// <summary>
    /// 当发生变更之后发生
    /// </summary>
    public event Action<NotifyChangeListEventArgs<T>>? ListChanged;
    /// <summary>  
    /// 引发 OnListChanged 事件。  
    /// </summary>  
    protected virtual void OnListChanged(NotifyChangeListEventArgs<T> e) 
    { 
        FireListChanged(e);
    }  
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public void FireListChanged(NotifyChangeListEventArgs<T> e) 
    {
        ListChanged?.Invoke(e);
    }                  

    #endregion

    #region 对公开方法的处理

    /// <inheritdoc/>
    public new T this[int index]
    {
        get => base[index];
        set 
        {
            // Setting an equal value, as judged by Util.IsEquals, raises no events and writes
            // nothing.
            var originalValue = this[index];
            var eq = Util.IsEquals(originalValue, value);
            if (eq) return;

            var e = new NotifyChangeListEventArgs<T>(this) { ChangeType = ListChangedType.ItemChanged };
            e.Deleted.Add(new ListItemChanged<T> { Index=index,Value = originalValue});
            e.Inserted.Add(new ListItemChanged<T> { Index = index, Value = value });
            // The event args hold the old value in Deleted and the new value in Inserted, both at
            // the same index.
            if (OnListChanging(e))return;    

            base[index] = value;
            OnListChanged(e);
        }
    }

    /// <inheritdoc/>
    public new void Clear()
    {
        var e = new NotifyChangeListEventArgs<T>(this) { ChangeType = ListChangedType.Reset };
        // Each current item is recorded with its index before anything is removed, so handlers can
        // see the full contents being reset.
        for (int i = 0; i < Count; i++)
        {
            e.Deleted.Add(new ListItemChanged<T>() { Index=i,Value=this[i] });
        }
        if (OnListChanging(e)) return;
        base.Clear();
        OnListChanged(e);
    }

    /// <inheritdoc/>
    public new void AddRange(IEnumerable<T> collection)
    {
        // An empty collection raises no events. The collection is enumerated more than once, so a
        // sequence that is generated on each pass could yield different items.
        if (!collection.Any()) return;
        var e = new NotifyChangeListEventArgs<T>(this) { ChangeType = ListChangedType.ItemAdded };
        foreach (var item in collection)
        {
            e.Inserted.Add(new ListItemChanged<T> { Value=item });
        }
        if (OnListChanging(e)) return;
        foreach (var item in e.Inserted)
        {
            // Indexes are assigned only after ListChanging, so handlers of that event see them
            // unset. Each item gets the Count before it is appended; with 3 items present, adding
            // two gives indexes 3 and 4.
            item.Index = Count;
            base.Add(item.Value);
        }
        OnListChanged(e);
    }

    /// <inheritdoc/>
    public new void Add(T item)
    {
        // A single add goes through AddRange so that it raises the same events with one entry.
        AddRange(new[] { item });
    }

    /// <inheritdoc/>
    public new void Insert(int index, T item)
    {
        InsertRange(index, new[] { item });
    }

    /// <inheritdoc/>
    public new void InsertRange(int index, IEnumerable<T> collection)
    {
        if (!collection.Any()) return;
        var e = new NotifyChangeListEventArgs<T>(this) { ChangeType = ListChangedType.ItemAdded };
        foreach (var item in collection)
        {
            e.Inserted.Add(new ListItemChanged<T> { Value=item });
        }
        if (OnListChanging(e)) return;
        foreach (var item in e.Inserted)
        {
            // Items go in at consecutive positions. For example, inserting [a, b] at 1 places a at
            // 1 and b at 2, keeping their order ahead of the old item at 1.
            item.Index = index++;
            base.Insert(item.Index, item.Value);
        }
        OnListChanged(e);
    }

    /// <inheritdoc/>
    public new bool Remove(T item)
    {
        // Only the first equal item is removed, and it goes through RemoveAt so that the events
        // fire.
        var index = IndexOf(item);
        if (index == -1) return false;
        RemoveAt(index);
        return true;
    }

    /// <inheritdoc/>
    public new int RemoveAll(Predicate<T> match)
    {
        // Matches are collected in ascending index order before anything is removed.
        var e = new NotifyChangeListEventArgs<T>(this) { ChangeType = ListChangedType.ItemDeleted };
        for (int i = 0; i < Count; i++)
        {
            if (match(this[i]))
            {
                e.Deleted.Add(new ListItemChanged<T>() { Index = i, Value = this[i] });
            }
        }
        // With no match, or on cancel, nothing is removed and 0 is returned.
        if (e.Deleted.Count == 0 || OnListChanging(e)) return 0;
        // Removing from the highest index down keeps the recorded lower indexes valid. With
        // matches at 1 and 3, removing 1 first would shift the item at 3 to 2.
        for (int i = e.Deleted.Count - 1; i >= 0; i--)
        {
            base.RemoveAt(e.Deleted[i].Index);
        }
        OnListChanged(e);
        return e.Deleted.Count;
    }

    /// <inheritdoc/>
    public new void RemoveAt(int index)
    {
        RemoveRange(index, 1);
    }

    /// <inheritdoc/>
    public new void RemoveRange(int index, int count)
    {
        // A non-positive count, or an index at or past the end, does nothing and raises no events.
        if(count<=0 || Count<=index)return;
        var e = new NotifyChangeListEventArgs<T>(this) { ChangeType = ListChangedType.ItemDeleted };
        // The range is clipped at the end of the list. With Count 5, index 3 and count 10, only
        // indexes 3 and 4 are recorded and removed.
        for (int i = index; i < index + count && i < Count; i++)
        {
            e.Deleted.Add(new ListItemChanged<T>() { Index = i, Value = this[i] });
        }
        if (OnListChanging(e)) return;
        for (int i = e.Deleted.Count - 1; i >= 0; i--)
        {
            base.RemoveAt(e.Deleted[i].Index);
        }
        OnListChanged(e);
    }

    #endregion
}

/// <summary>
/// 可实时通知集合变更的集合的变更事件参数
/// </summary>
public class NotifyChangeListEventArgs<T> : EventArgs
{
    /// <param name="lst"></param>
    public NotifyChangeListEventArgs(NotifyChangeList<T> lst)
    {
        List = lst;
        Deleted = new();
        Inserted = new();
    }

    /// <summary>
    /// 关联的集合
    /// </summary>
    public NotifyChangeList<T> List { get; }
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
