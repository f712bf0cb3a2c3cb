/*
 * Base for entities whose properties report changes through a cancellable PropertyChanging event
 * and a PropertyChanged event. Property wrappers call FirePropertyChanging and FirePropertyChanged
 * by name. Each event can be suspended for a single property name or, through an "All" or "Any"
 * entry, for every property. Construction subscribes the virtual Me_ handlers, so a derived class
 * can react to every change, and Dispose detaches them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardavia.NotifyChange;

/// <summary>
/// 可实时通知属性变更的实体基类
/// </summary>
public abstract class NotifyPropertyChange:IDisposable
{
    #region 属性变更通知

    /// <summary>
    /// 挂起的单个属性的变更通知器的属性名结合
    /// </summary>
    /// <param name="lst"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public static bool EventSuspendList_Contains(List<string> lst, string propertyName)
    {
        // A name matches exactly and with case; alternatively, any entry equal to "All" or "Any"
        // in any case suspends every name. So ["ALL"] covers all properties, but ["Name"] does not
        // cover "name".
        return lst.Contains(propertyName) || lst.Any(i => EventSuspendAnyProperty.Any(n => n.Equals(i, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// 挂起属性变更通知之前事件的属性名数组
    /// </summary>
    public List<string> __EventSuspend_PropertyChanging { get; } = new();
    /// <summary>
    /// 挂起属性变更通知之后事件的属性名数组
    /// </summary>
    public List<string> __EventSuspend_PropertyChanged = new();
    /// <summary>
    /// 挂起属性变更通知之前事件的任何属性名
    /// </summary>
    public static readonly string[] EventSuspendAnyProperty = ["All", "Any"];

    #endregion

    /// <inheritdoc/>
    public NotifyPropertyChange()
    {
        // Subscribing in the constructor means the virtual Me_ handlers, including derived
        // overrides, see every change from the start.
        StartEventListener_PropertyChange();
    }
    /// <summary>
    /// 开启属性变更事件监听
    /// </summary>
    public void StartEventListener_PropertyChange()
    {
        // Each call adds the handlers again, so calling it twice makes them run twice for each
        // event.
        PropertyChanging += Me_PropertyChanging;
        PropertyChanged += Me_PropertyChanged;
    }
    /// <summary>
    /// 关闭属性变更事件监听
    /// </summary>
    public void StopEventListener_PropertyChange()
    {
        PropertyChanging -= Me_PropertyChanging;
        PropertyChanged -= Me_PropertyChanged;
    }
    /// <summary>
    /// 属性修改通知的预先处理
    /// </summary>
    protected virtual bool Me_PropertyChanging(NotifyPropertyChange me, PropertyChangeEventArgs e)
    {
        // The default pre-handler never cancels a change.
        return false;
    }
    /// <summary>
    /// 属性变更通知的预先处理
    /// </summary>
    protected virtual void Me_PropertyChanged(NotifyPropertyChange me, PropertyChangeEventArgs e)
    {

    }

    #region IDisposable

    /// <summary>
    /// 是否已处置
    /// </summary>
    protected bool disposedValue;
    /// <summary>
    /// 处置资源
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // Only the first Dispose call has any effect, and later calls return at once.
        if (disposedValue) return;
        
        if (disposing)
        {
            // The handlers are detached only on explicit disposal.
            StopEventListener_PropertyChange();
        }

        disposedValue = true;
    }
    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion

    #region PropertyChanging

    /// <summary>
    /// 挂起或恢复属性变更通知之前事件
    /// </summary>
    /// <param name="propertyName">挂起或恢复属性变更通知之前事件的属性名，此属性名 EventSuspendAnyProperty 中的某个项表示挂起所有的属性，建议仅挂起或恢复一个属性</param>
    /// <param name="Resume">是否恢复，及此属性名缺省值为 False</param>
    public void EventSuspend_PropertyChanging(string propertyName, bool Resume = false)
    {
        // An entry is added only when it is absent and removed only when present, so the list
        // holds no duplicates. Resuming "Name" does not lift a suspension made through "All".
        if (Resume && __EventSuspend_PropertyChanging.Contains(propertyName))
        {
            __EventSuspend_PropertyChanging.Remove(propertyName);
        }
        else if (!Resume && !__EventSuspend_PropertyChanging.Contains(propertyName))
        {
            __EventSuspend_PropertyChanging.Add(propertyName);
        }
    }
    /// <summary>
    /// 在属性值更改前发生
    /// </summary>
    public event Func<NotifyPropertyChange, PropertyChangeEventArgs, Boolean>? PropertyChanging;
    /// <summary>  
    /// 引发 PropertyChanging 事件。  
    /// </summary>  
    protected virtual Boolean OnPropertyChanging(string propertyName, Object? originalValue, Object? newValue)
    {
        return FirePropertyChanging(propertyName,originalValue,newValue);
    }
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public virtual Boolean FirePropertyChanging(string propertyName, Object? originalValue, Object? newValue)
    {
        // Without subscribers, or while suspended, the change is reported as not cancelled, so it
        // goes ahead.
        if (PropertyChanging == null || __EventSuspend_PropertyChanging.Contains(propertyName) || __EventSuspend_PropertyChanging.Any(i => EventSuspendAnyProperty.Any(n => n.Equals(i, StringComparison.OrdinalIgnoreCase))))
            return false;

        // A fresh args object with Cancel false is built for each call. After every handler has
        // run, its Cancel value is the result.
        var e = new PropertyChangeEventArgs(propertyName) { OriginalValue = originalValue, NewValue = newValue };
        PropertyChanging(this, e);
        return e.Cancel;
    }

    #endregion

    #region PropertyChanged

    /// <summary>
    /// 挂起或恢复属性变更通知之后事件
    /// </summary>
    /// <param name="propertyName">挂起或恢复属性变更通知之后事件的属性名，此属性名 EventSuspendAnyProperty 中的某个项表示挂起所有的属性，建议仅挂起或恢复一个属性</param>
    /// <param name="Resume">是否恢复，及此属性名缺省值为 False</param>
    public void EventSuspend_PropertyChanged(string propertyName, bool Resume = false)
    {
        // This follows the same add-if-absent and remove-if-present rule as the PropertyChanging
        // list.
        if (Resume && __EventSuspend_PropertyChanged.Contains(propertyName))
        {
            __EventSuspend_PropertyChanged.Remove(propertyName);
        }
        else if (!Resume && !__EventSuspend_PropertyChanged.Contains(propertyName))
        {
            __EventSuspend_PropertyChanged.Add(propertyName);
        }
    }
    /// <summary>
    /// 在属性值更改时发生
    /// </summary>
    public event Action<NotifyPropertyChange, PropertyChangeEventArgs>? PropertyChanged;
    /// <summary>  
    /// 引发 PropertyChanged 事件。  
    /// </summary>  
    protected virtual void OnPropertyChanged(string propertyName, Object? originalValue, Object? newValue)
    {
        FirePropertyChanged(propertyName,originalValue,newValue);
    }
    /// <summary>  
    /// 触发事件  
    /// </summary>  
    public virtual void FirePropertyChanged(string propertyName, Object? originalValue, Object? newValue)
    {
        // The same exact-name or "All"/"Any" suspension test decides whether handlers run.
        if (PropertyChanged == null || __EventSuspend_PropertyChanged.Contains(propertyName) || __EventSuspend_PropertyChanged.Any(i => EventSuspendAnyProperty.Any(n => n.Equals(i, StringComparison.OrdinalIgnoreCase))))
            return;

        // The old and new values are boxed as objects, so handlers must cast them back to the
        // property's type.
        var e = new PropertyChangeEventArgs(propertyName) { OriginalValue = originalValue, NewValue = newValue };
        PropertyChanged(this, e);
    }

    #endregion
}
