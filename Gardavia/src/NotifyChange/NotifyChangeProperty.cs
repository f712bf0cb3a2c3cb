using Gardavia.Utils;
using System;

namespace Gardavia.NotifyChange;

/// <summary>
/// 可实时通知属性变更的属性
/// </summary>
public abstract class NotifyChangeProperty
{
    /// <param name="propertyName">属性名</param>
    /// <param name="instance">该属性所属的实例</param>
    protected NotifyChangeProperty(string propertyName, NotifyPropertyChange instance = null)
    {
        Instance = instance;
        PropertyName = propertyName;
    }

    /// <summary>
    /// 该属性所属的实例
    /// </summary>
    public NotifyPropertyChange Instance { get; }
    /// <summary>
    /// 属性名
    /// </summary>
    public string PropertyName { get; }
    /// <summary>
    /// 修改事件发生前是否禁止发生所属实例的修改事件，临时（下次修改时自动恢复发生）设置
    /// </summary>
    public bool ChangingSuspend { get; set; }
    /// <summary>
    /// 变更之后是否禁止发生所属实例的变更事件，临时（下次变更时自动恢复发生）设置
    /// </summary>
    public bool ChangedSuspend { get; set; }
}

/// <summary>
/// 可实时通知属性变更的属性
/// </summary>
public class NotifyChangeProperty<T> : NotifyChangeProperty
    where T : IEquatable<T>
{
    #region Value 值属性

    /// <summary>
    /// 值成员
    /// </summary>
    protected T Value_m = default;
    /// <param name="propertyName">属性名</param>
    /// <param name="instance">该属性所属的实例</param>
    public NotifyChangeProperty(string propertyName, NotifyPropertyChange instance = null) : base(propertyName, instance)
    {
    }
    /// <summary>
    /// 修改事件
    /// </summary>
    public event Func<string, T, T, bool>? Changing;
    /// <summary>
    /// 变更事件
    /// </summary>
    public event Action<string, T, T>? Changed;
    /// <summary>
    /// Value 值
    /// </summary>
    public T Value
    {
        get
        {
            return Value_m;
        }
        set
        {
            var originalValue = Value_m;
            var eq = Util.IsEquals(originalValue, value);
            if (eq) return;

            // Cancelling here leaves the stored value unchanged and raises no after-change event.
            if (OnChanging(originalValue, value)) return;
            Value_m = value;
            OnChanged(originalValue, value);
        }
    }
    /// <summary>
    /// 是否有值
    /// </summary>
    public bool HasValue => Value!=null;
    /// <summary>
    /// 修改事件
    /// </summary>
    protected virtual bool OnChanging(T originalValue, T newValue)
    {
        return FireChanging(originalValue, newValue);
    }
    /// <summary>
    /// 变更事件
    /// </summary>
    protected virtual void OnChanged(T originalValue, T newValue)
    {
        FireChanged(originalValue, newValue);
    }
    /// <summary>
    /// 触发修改事件
    /// </summary>
    public virtual bool FireChanging(T originalValue, T newValue)
    {
        var suspend = ChangingSuspend;
        ChangingSuspend = false;
        // A per-property flag, the owner's suspend list, or an "All"/"Any" entry each skip the
        // handlers, and a suspended change is never cancelled.
        if (!suspend && Instance != null && NotifyPropertyChange.EventSuspendList_Contains(Instance.__EventSuspend_PropertyChanging, PropertyName)) suspend = true;
        if (suspend) return false;
        if (Changing != null && Changing(PropertyName, originalValue, newValue)) return true;
        // The owner entity is asked only if the property's own Changing handler did not cancel.
        return Instance != null && Instance.FirePropertyChanging(PropertyName, originalValue, newValue);
    }
    /// <summary>
    /// 触发变更事件
    /// </summary>
    public virtual void FireChanged(T originalValue, T newValue)
    {
        var suspend = ChangedSuspend;
        ChangedSuspend = false;
        if (!suspend && Instance != null && NotifyPropertyChange.EventSuspendList_Contains(Instance.__EventSuspend_PropertyChanged, PropertyName)) suspend = true;
        // Suspension stops both the property's own Changed handler and the owner's notification.
        if (!suspend && Changed != null) Changed(PropertyName, originalValue, newValue);
        if (!suspend && Instance != null) Instance.FirePropertyChanged(PropertyName, originalValue, newValue);
    }

    #endregion
}
