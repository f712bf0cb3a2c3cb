using Gardavia;
using Gardavia.Extension;

namespace Tests;

public class CoreTests
{
    [Fact]
    public void C1_CastStaticAndExtensionForms()
    {
        Assert.Equal(12, "12".ChangeTypeT<int>());
        Assert.Equal(12, Cast.ChangeTypeT<int>("12"));
        Assert.Equal(-1, Cast.ChangeTypeT("x", -1));
        Assert.Equal(3.5, "3.5".ChangeType(typeof(double)));
        Assert.Equal((int?)7, Cast.ChangeType(7L, typeof(int?)));
        Assert.Equal(DayOfWeek.Friday, "Friday".ChangeTypeT<DayOfWeek>());
        Assert.Equal((5L, true), "5".TryChangeTypeT<long>());
        Assert.False(Cast.TryChangeType("abc", typeof(int)).r);
        Assert.Equal("0AFF", Cast.BytesToHexString(new byte[] { 10, 255 }));
        Assert.Equal(new byte[] { 10, 255 }, Cast.HexStringToBytes("0x0AFF"));
        Assert.Equal(new byte[] { 10, 255 }, Cast.HexStringToBytesList("0AFF"));
        Assert.Equal(1, Cast.ToExcelObject(true));
    }

    [Fact]
    public void C6_HtmlAndUrlEncodeThroughAntiXss()
    {
        Assert.Equal("&lt;a href=&quot;x&quot;&gt;", "<a href=\"x\">".HtmlEncode());
        Assert.Equal("<a>", "<a>".HtmlEncode().HtmlDecode());
        Assert.Equal("a%20b%26c%3d%e4%b8%ad", "a b&c=中".UrlEncode().ToLowerInvariant());
        Assert.Equal("%d6%d0", "中".UrlEncode(GetGb2312()).ToLowerInvariant());
    }

    static System.Text.Encoding GetGb2312()
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        return System.Text.Encoding.GetEncoding("gb2312");
    }

    [Fact]
    public void C8_ToWeekDay()
    {
        Assert.Equal(WeekDay.Monday, DayOfWeek.Monday.ToWeekDay());
        Assert.Equal(WeekDay.Sunday, DayOfWeek.Sunday.ToWeekDay());
        Assert.Equal(WeekDay.None, ((DayOfWeek)9).ToWeekDay());
    }

    [Fact]
    public void C11_EventSuspendRegistries()
    {
        var ctrl = new object();
        var reg = Ext_EventSuspend.EventSuspend;
        reg.Add(ctrl, "Click");
        Assert.True(reg.Contains(ctrl, "Click"));
        Assert.False(reg.Contains(ctrl, "KeyDown"));
        reg.Add(ctrl, "");
        Assert.True(reg.Contains(ctrl, "KeyDown"));
        Assert.True(reg.Remove(ctrl, "Click"));
        Assert.True(reg.Remove(ctrl, null!));
        Assert.False(reg.Contains(ctrl, "Click"));

        Action a = () => { };
        a.Suspend();
        a.Suspend();
        Assert.True(a.IsSuspend());
        a.Resume();
        Assert.False(a.IsSuspend());
    }

    [Fact]
    public void C14_EveryEaseStartsAtZeroAndEndsAtOne()
    {
        foreach (var type in Enum.GetValues<EaseType>())
        {
            Assert.True(Math.Abs(Easer.Evaluate(type, 0f)) < 1e-4f, type + " at 0");
            Assert.True(Math.Abs(Easer.Evaluate(type, 1f) - 1f) < 1e-4f, type + " at 1");
        }
        Assert.True(Easer.Evaluate(EaseType.InBack, 0.5f) < 0);
    }
}
