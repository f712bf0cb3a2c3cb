/*
 * Finds the latest occurrence of a cron schedule within a time window, which by default is the
 * year before now.
 */
using NCrontab;

namespace Gardavia.Extension;

public static class Ext_Crontab
{
    /// <summary>
    /// 取上次计划时间
    /// </summary>
    public static (DateTime ago, bool succ) GetPreOccurrence(this CrontabSchedule me, DateTime? dtEnd = null, DateTime? dtBegin = null)
    {
        dtEnd ??= DateTime.Now;
        dtBegin ??= dtEnd.Value.AddYears(-1);
        var preDt = dtEnd.Value;
        var success = true;
        try
        {
            // Last throws when the window holds no occurrence, and the result is then (dtEnd,
            // false).
            preDt = me.GetNextOccurrences(dtBegin.Value, dtEnd.Value).Last();
        }
        catch
        {
            success = false;
        }

        return (preDt, success);
    }
}
