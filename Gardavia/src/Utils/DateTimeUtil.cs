/*
 * Extension helpers that move a DateTime to the Monday or Sunday of its week, with weeks running
 * Monday to Sunday, or to the first or last day of its month, plus a whole-years age from a
 * birthday.
 */
namespace Gardavia.Utils;

public static class DateTimeUtil
{
    public static DateTime GetMonday(this DateTime me, bool timeZero = false)
    {
        int i = Convert.ToInt32(me.DayOfWeek);
        // Maps DayOfWeek, where Sunday is 0, to days since Monday: Wednesday 3 becomes 2 and
        // Sunday becomes 6. The time of day is kept unless timeZero is set.
        i = i == 0 ? 6 : i - 1;
        var rtn = me.AddDays(-i);
        if (timeZero)
        {
            rtn = rtn.Date;
        }
        return rtn;
    }

    public static DateTime GetSunday(this DateTime me, bool timeZero = false)
    {
        int i = Convert.ToInt32(me.DayOfWeek);
        // Sunday counts as 7, so it returns the same day; Wednesday 3 moves forward 4 days.
        i = i == 0 ? 7 : i;
        var rtn = me.AddDays(7 - i);
        if (timeZero)
        {
            rtn = rtn.Date;
        }
        return rtn;
    }

    public static DateTime GetFirstDayOfMonth(this DateTime me, bool timeZero = false)
    {
        var rtn = new DateTime(me.Year, me.Month, 1);
        if (timeZero)
        {
            rtn = rtn.Date;
        }
        return rtn;
    }
    /// <summary>
    /// 当月最后一天
    /// </summary>
    public static DateTime GetLastDayOfMonth(this DateTime me, bool timeZero = false)
    {
        var dayCount = DateTime.DaysInMonth(me.Year, me.Month);
        var rtn = new DateTime(me.Year, me.Month, dayCount);
        if (timeZero)
        {
            rtn = rtn.Date;
        }
        return rtn;
    }


    /// <summary>
    /// 通过生日计算年龄(周岁)
    /// </summary>
    public static int CalcAgeByBirthday(DateOnly birthday)
    {
        var dt = DateTime.Now;
        //生日今天前，年龄-1
        var age = dt.Year - birthday.Year;
        if (dt.Month < birthday.Month || (dt.Month == birthday.Month && dt.Day < birthday.Day))
        {
            age--;
        }
        // A birthday later than today gives a negative difference, which is clamped to 0.
        return age < 0 ? 0 : age;
    }
}
