using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using Gardavia;
using Gardavia.Collections;
using Gardavia.Extension;
using Gardavia.GardaviaMath;
using Gardavia.NotifyChange;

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
    public class Person { public string Name { get; set; } = ""; public Addr Addr { get; set; } public Addr Home; public int Age; }
    public class Addr { public string City { get; set; } = ""; }

    [Fact]
    public void C3_FromDicAssignsCreatedChild()
    {
        var p = new Person();
        p.FromDic((IDictionary<string, object>)"{\"Name\":\"Bob\",\"Addr\":{\"City\":\"Z\"},\"Home\":{\"City\":\"Y\"}}".FromJsonStr());
        Assert.Equal(("Bob", "Z", "Y"), (p.Name, p.Addr?.City, p.Home?.City));
    }

    [Fact]
    public void C9_EventArgsListChangedKeepsIndexOrder()
    {
        var e = new EventArgsListChanged<string>("x", ListChangedType.ItemMoved, 1, 3);
        Assert.Equal((1, 3), (e.OldIndex, e.NewIndex));
    }

    [Fact]
    public void C9_DictionaryIndexerReplacesEntry()
    {
        var d = new Gardavia.Collections.Dictionary<string, int, string>();
        d.Add("a", 1, "x");
        d["a"] = new Gardavia.Collections.KeyValuePair<string, int, string> { Key = "a", Value1 = 2 };
        Assert.Equal((2, 1), (d["a"].Value1, d.Keys.Count));
    }

    [Fact]
    public void C10_SuspendFlagsLastOneChange()
    {
        var p = new NotifyChangeProperty<int>("P");
        int changing = 0, changed = 0;
        p.Changing += (_, _, _) => { changing++; return false; };
        p.Changed += (_, _, _) => changed++;
        p.ChangingSuspend = true;
        p.Value = 1;
        p.Value = 2;
        p.ChangedSuspend = true;
        p.Value = 3;
        p.Value = 4;
        Assert.Equal((3, 2, 4), (changing, changed, p.Value));
    }

    class ChunkStream(byte[] data) : MemoryStream(data)
    {
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 4));
    }

    [Fact]
    public void C12_SaveToFileReadsEveryChunk()
    {
        var path = Path.GetTempFileName();
        byte[] data = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10];
        new ChunkStream(data).SaveToFile(path);
        Assert.Equal(data, File.ReadAllBytes(path));
        File.Delete(path);
    }

    [Fact]
    public void C13_RandomSkipsEmptySubRanges()
    {
        var ports = new MathRange<int> { Min = 8000, Max = 8010, IncludeMax = true };
        var longs = new MathRange<long> { Min = 0, Max = 2 };
        for (int i = 0; i < 200; i++)
        {
            var v = RandomNum.RandomInt(ports, [8003, 8004]);
            Assert.True(v >= 8000 && v <= 8010 && v != 8003 && v != 8004, v.ToString());
            Assert.Equal(0, RandomNum.RandomInt(new MathRange<int> { Min = 0, Max = 2 }, [1]));
            Assert.Equal(0L, RandomNum.RandomLong(longs, [1L]));
        }
    }
}
