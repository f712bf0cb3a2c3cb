namespace Gardavia.NotifyChange;

/// <summary>
/// 属性变更事件参数
/// </summary>
public class PropertyChangeEventArgs : EventArgs
{
    /// <param name="propertyName"></param>
    public PropertyChangeEventArgs(string propertyName) => PropertyName = propertyName;
    /// <summary>
    /// 属性名
    /// </summary>
    public String PropertyName { get; }
    /// <summary>
    /// 在修改之前的事件中可设置此属性为 True，以阻止此次属性变更
    /// </summary>
    public bool Cancel { get; set; } = false;
    /// <summary>
    /// 属性原始值
    /// </summary>
    public Object? OriginalValue { get; set; }
    /// <summary>
    /// 属性的新将要的值
    /// </summary>
    public Object? NewValue { get; set; }
}
