/*
 * Converts between DateTime values and a count of seconds since 1970-01-01 as seen in a given time
 * zone, and maps DayOfWeek to WeekDay. Both conversions shift that epoch into the zone with
 * ConvertTimeFromUtc and take differences from it, so each undoes the other for the same zone.
 */
namespace Gardavia.Extension
{
    /// <summary>DateTime类型的扩展</summary>
    public static class Ext_DateTime
    {
        /// <summary>将时间转换为Cpp系统使用的时间格式(1970年1月1日)</summary>
        /// <param name="dtLocal">本地时间</param>
        /// <param name="tz">待转换的时区,默认使用本机时区</param>
        /// <returns>Cpp系统使用的时间额秒数格式</returns>
        public static double GetCppDateTime(this DateTime dtLocal, TimeZoneInfo? tz = null)
        {
            // The epoch is shifted by tz's offset at 1970; for UTC+8 it becomes 1970-01-01 08:00,
            // so a dtLocal of 09:00 that day gives 3600 seconds.
            if (tz == null) tz = TimeZoneInfo.Local;
            //当前时区 "1970年1月1日 00:00:00" 的截止日期格式(注意UTC时,时间为0,需要转为本地时,4点起)
            DateTime dt = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(1970, 1, 1), tz); //1970年1月1日本地日期                
            return (dtLocal - dt).TotalSeconds;
        }

        /// <summary>将当前的Cpp时间格式值转换为本地时间</summary>
        /// <param name="cppValue">Cpp系统的时间值格式</param>
        /// <param name="tz">时区参数,默认为本地时区</param>
        /// <returns>等价的本地时间</returns>
        public static DateTime ToDateTimeFromCppDateTime(this double cppValue, TimeZoneInfo? tz = null)
        {
            // Same shifted epoch as GetCppDateTime, with the seconds added back, so 3600 in UTC+8
            // gives 1970-01-01 09:00.
            if (tz == null) tz = TimeZoneInfo.Local;
            //1970年1月1日00:00:00 在本地时间表达下本应该是UTC时间0(实际可能是 1970年01月01日 04:00:00)
            return TimeZoneInfo.ConvertTimeFromUtc(new DateTime(1970, 1, 1), tz).AddSeconds(cppValue);
        }

        /// <summary>转换WeekDay/DayOfWeek</summary>
        public static WeekDay ToWeekDay(this DayOfWeek me)
        {
            // A value outside the seven named days maps to WeekDay.None instead of throwing.
            return me switch
            {
                DayOfWeek.Monday => WeekDay.Monday,
                DayOfWeek.Tuesday => WeekDay.Tuesday,
                DayOfWeek.Wednesday => WeekDay.Wednesday,
                DayOfWeek.Thursday => WeekDay.Thursday,
                DayOfWeek.Friday => WeekDay.Friday,
                DayOfWeek.Saturday => WeekDay.Saturday,
                DayOfWeek.Sunday => WeekDay.Sunday,
                _ => WeekDay.None,
            };
        }
    }
}
