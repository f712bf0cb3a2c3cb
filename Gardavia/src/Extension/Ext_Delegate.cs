using Gardavia.Collections;

namespace Gardavia.Extension;

/// <summary> 委托事件挂起扩展 </summary>
public static class Ext_Delegate
{
    /// <summary> (部分的)转义委托事件(用于通过消息通知对UI的更改) </summary>
    static readonly IListWapper<Delegate> m_EventSuspend = new();

    /// <summary> 挂起委托 </summary>
    public static void Suspend(this Delegate me) => m_EventSuspend.AddUnique(me);

    /// <summary> 恢复委托 </summary>
    public static void Resume(this Delegate me) => m_EventSuspend.Remove(me);

    /// <summary> 委托是否已被暂停 </summary>
    public static bool IsSuspend(this Delegate me) => m_EventSuspend.Contains(me);
}
