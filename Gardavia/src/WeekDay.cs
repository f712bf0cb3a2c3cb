/*
 * Numbers the days Monday 1 to Sunday 7, with None as 0.
 */
namespace Gardavia;

/// <summary>
/// 星期(周一为一周的第一天)
/// </summary>
public enum WeekDay
{
    None,
    Monday,
    Tuesday,
    Wednesday,
    Thursday,
    Friday,
    Saturday,
    Sunday,
}
