/*
 * Classifies a date against published holiday-calendar JSON, fetched over HTTP or read from local
 * files. Both overloads deserialize Json_Response with Newtonsoft.Json and look for a Holiday
 * entry on the same calendar date. An off-day entry returns 10 and a working-day entry returns 11.
 * Dates with no entry fall back to the weekday, numbered Monday 1 through Sunday 7. The file
 * overload reads each file through TxtFileHelper.ReadAllText, so a file whose encoding cannot be
 * detected is skipped.
 */
using Gardavia.Net;
using Gardavia.Text;

using Newtonsoft.Json;

namespace Gardavia.Utils;

/// <summary>
/// https://github.com/NateScarlet/holiday-cn
/// </summary>
public static class NateScarlet_HolidayCn
{
    /// <summary>
    /// 遇到无法判定的日期时，返回DayOfWeek
    /// </summary>
    public static async Task<int> HolidayOfWeek(DateTime date)
    {
        var thisYear = date.Year;
        // The next year's list is fetched too and appended after this year's, so the first match
        // across both lists wins.
        var nextYear = date.Year + 1;
        var url1 = $"https://fastly.jsdelivr.net/gh/NateScarlet/holiday-cn@master/{thisYear}.json";
        var url2 = $"https://fastly.jsdelivr.net/gh/NateScarlet/holiday-cn@master/{nextYear}.json";

        // CacheDisabled is set on the shared HttpClientor instance, not per call, so it also
        // applies to other requests made through that instance.
        HttpClientor.Instance.CacheDisabled = true;
        // Requests run one after another; a failed request (such as a year not yet published) or a
        // body that yields no days list adds nothing.
        var rsp1 = await HttpClientor.Instance.Client.GetAsync(url1);
        var rsp2 = await HttpClientor.Instance.Client.GetAsync(url2);
        var json1 = rsp1.IsSuccessStatusCode ? await rsp1.Content.ReadAsStringAsync() : string.Empty;
        var json2 = rsp2.IsSuccessStatusCode ? await rsp2.Content.ReadAsStringAsync() : string.Empty;

        var json_rsp1 = JsonConvert.DeserializeObject<Json_Response>(json1);
        var json_rsp2 = JsonConvert.DeserializeObject<Json_Response>(json2);
        var holidays = new List<Holiday>();
        if (json_rsp1 is not null && json_rsp1.days is not null)
        {
            holidays.AddRange(json_rsp1.days);
        }
        if (json_rsp2 is not null && json_rsp2.days is not null)
        {
            holidays.AddRange(json_rsp2.days);
        }
        var day = holidays.FirstOrDefault(x => x.date == DateOnly.FromDateTime(date));
        if (day is not null)
        {
            return day.isOffDay ? 10 : 11;
        }
        var dw = (int)date.DayOfWeek;
        // DayOfWeek numbers Sunday 0; mapping it to 7 makes results run Monday 1 to Sunday 7,
        // which never collides with 10 or 11.
        dw = dw == 0 ? 7 : dw;
        return dw;
    }

    /// <summary>
    /// 遇到无法判定的日期时，返回DayOfWeek
    /// </summary>
    public static int HolidayOfWeek(DateTime date, IList<string> jsonFiles)
    {

        // Files are tried in list order; the first one holding the date decides and later files
        // are not read. Missing files are skipped, as are files whose reading fails.
        foreach (var jsonFullFileName in jsonFiles)
        {
            if (!File.Exists(jsonFullFileName))
            {
                continue;
            }
            var directory = Path.GetDirectoryName(jsonFullFileName)!;
            var fileName = Path.GetFileName(jsonFullFileName);
            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            // FullFileNameWithoutExt is built by plain concatenation with the file name, so the
            // directory needs its trailing separator.
            if (!directory.EndsWith(Path.DirectorySeparatorChar))
            {
                directory += Path.DirectorySeparatorChar;
            }
            var result = new TxtTaskResult
            {
                FileNameWithoutExt = fileNameWithoutExt,
                FullFileNameWithoutExt = directory + fileNameWithoutExt,
                FileExt = Path.GetExtension(fileName),
            };
            var json = TxtFileHelper.ReadAllText(result);

            if (!result.Success)
            {
                continue;
            }
            var json_rsp = JsonConvert.DeserializeObject<Json_Response>(json);
            if (json_rsp?.days is not null)
            {
                var day = json_rsp.days.FirstOrDefault(x => x.date == DateOnly.FromDateTime(date));
                if (day is not null)
                {
                    return day.isOffDay ? 10 : 11;
                }
            }
        }
        var dw = (int)date.DayOfWeek;
        dw = dw == 0 ? 7 : dw;
        return dw;
    }

    /// <summary>
    /// Property names are lower-case to match the JSON keys; year and papers are deserialized but
    /// not read here.
    /// </summary>
    public class Json_Response
    {
        public int year { get; set; }
        public List<string>? papers { get; set; }
        public List<Holiday>? days { get; set; }
    }
    public class Holiday
    {
        public string name { get; set; }
        public DateOnly date { get; set; }
        public bool isOffDay { get; set; }
    }
}
