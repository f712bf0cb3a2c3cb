#region
using Gardavia.Collections;
#endregion

namespace Gardavia.Extension;

/// <summary> (部分的)转义委托事件(用于通过消息通知对UI的更改) </summary>
public static class Ext_EventSuspend
{
    /// <summary> (部分的)转义委托事件(用于通过消息通知对UI的更改) </summary>
    public static IListWapper<CSMember> EventSuspend { get; } = new(new List<CSMember>());

    #region 挂起、恢复和判定
    /// <summary> 检测指定的委托是否被挂起 </summary>
    /// <param name="me"></param>
    /// <param name="ctrl"></param>
    /// <param name="EventName">委托事件名</param>
    public static bool Contains(this IListWapper<CSMember> me, object ctrl, string EventName)
    {
        // Null, empty and whitespace names all become the empty name, which stands for every event
        // of the control.
        if (string.IsNullOrWhiteSpace(EventName)) EventName = string.Empty;
        // 路数1:By 指定委托
        CSMember mct = new CSMember(ctrl, EventName);
        if (me.Contains(mct))
        {
            return true;
        }
        // With an empty name the first lookup already checked the control-wide entry, so a second
        // lookup is not needed.
        if (string.IsNullOrWhiteSpace(EventName)) return false;
        // 路数2: 控件内一切委托
        mct.MemberName = string.Empty;
        // Falls back to the entry that suspends all events of the control.
        return me.Contains(mct);
    }

    /// <summary> 挂起指定的委托 </summary>
    /// <param name="me"></param>
    /// <param name="ctrl"></param>
    /// <param name="EventName">委托事件名</param>
    public static void Add(this IListWapper<CSMember> me, object ctrl, string EventName)
    {
        // Blank names get the same normalization as in Contains and Remove, so entries line up
        // across all three.
        if (string.IsNullOrWhiteSpace(EventName)) EventName = string.Empty;
        CSMember mct = new CSMember(ctrl, EventName);
        me.Add(mct);
    }

    /// <summary> 恢复指定的委托 </summary>
    /// <param name="me"></param>
    /// <param name="ctrl"></param>
    /// <param name="EventName">委托事件名</param>
    public static bool Remove(this IListWapper<CSMember> me, object ctrl, string EventName)
    {
        if (string.IsNullOrWhiteSpace(EventName)) EventName = string.Empty;
        CSMember mct = new CSMember(ctrl, EventName);
        return me.Remove(mct);
    }
    #endregion
}
