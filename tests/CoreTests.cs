/*
 * Checks Gardavia's helpers with xUnit facts, each comparing results against fixed expected
 * values. The groups covered are casts and hex strings, HTML and URL encoding, dates with cron
 * schedules and a holiday file, event suspension, easing curves, object-to-dictionary mapping and
 * JSON. Further facts cover reflection names, enums, small collections, change-notifying lists and
 * properties, ranges and random numbers, exception wrapping, assembly probing and singletons.
 * Facts that write files put them under the temp folder. The event-suspend registry and
 * GlobalObject's singletons are process-wide state that several facts touch. Some facts drive work
 * from many threads to check that counts and reported items stay consistent.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using Gardavia;
using Gardavia.Collections;
using Gardavia.Extension;
using Gardavia.GardaviaMath;
using Gardavia.NotifyChange;
using Gardavia.Reflection;
using Gardavia.Utils;
using NCrontab;

namespace Tests;

public class CoreTests
{
    [Fact]
    public void C1_CastStaticAndExtensionForms()
    {
        Assert.Equal(12, "12".ChangeTypeT<int>());
        Assert.Equal(12, Cast.ChangeTypeT<int>("12"));
        // A string that cannot become an int yields the given default -1 instead of throwing.
        Assert.Equal(-1, Cast.ChangeTypeT("x", -1));
        Assert.Equal(3.5, "3.5".ChangeType(typeof(double)));
        // A long 7 converts to Nullable<int> and is expected back as 7.
        Assert.Equal((int?)7, Cast.ChangeType(7L, typeof(int?)));
        Assert.Equal(DayOfWeek.Friday, "Friday".ChangeTypeT<DayOfWeek>());
        // The Try form returns (value, success); "5" gives (5L, true), and .r below is the success
        // flag.
        Assert.Equal((5L, true), "5".TryChangeTypeT<long>());
        Assert.False(Cast.TryChangeType("abc", typeof(int)).r);
        // Each byte becomes two upper-case hex digits with no separator: 10 gives 0A and 255 gives
        // FF.
        Assert.Equal("0AFF", Cast.BytesToHexString(new byte[] { 10, 255 }));
        // A leading 0x is accepted and skipped before the digit pairs are read.
        Assert.Equal(new byte[] { 10, 255 }, Cast.HexStringToBytes("0x0AFF"));
        Assert.Equal(new byte[] { 10, 255 }, Cast.HexStringToBytesList("0AFF"));
        Assert.Equal(1, Cast.ToExcelObject(true));
    }

    [Fact]
    public void C6_HtmlAndUrlEncodeThroughAntiXss()
    {
        // The characters <, > and the double quote are expected as entities, while letters and =
        // stay as they are.
        Assert.Equal("&lt;a href=&quot;x&quot;&gt;", "<a href=\"x\">".HtmlEncode());
        Assert.Equal("<a>", "<a>".HtmlEncode().HtmlDecode());
        // The expected text shows a space as %20 rather than +, & as %26, = as %3d, and 中 as its
        // three UTF-8 bytes e4 b8 ad. The comparison is lower-cased so the case of hex digits does
        // not matter.
        Assert.Equal("a%20b%26c%3d%e4%b8%ad", "a b&c=中".UrlEncode().ToLowerInvariant());
        // With gb2312 the same character is two bytes, d6 d0, so the chosen encoding decides which
        // bytes are escaped.
        Assert.Equal("%d6%d0", "中".UrlEncode(GetGb2312()).ToLowerInvariant());
    }

    static System.Text.Encoding GetGb2312()
    {
        // On .NET, code pages such as gb2312 are only available after the
        // CodePagesEncodingProvider is registered; without this, GetEncoding throws.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        return System.Text.Encoding.GetEncoding("gb2312");
    }

    [Fact]
    public void C8_DatesSchedulesAndHolidays()
    {
        Assert.Equal(WeekDay.Monday, DayOfWeek.Monday.ToWeekDay());
        Assert.Equal(WeekDay.Sunday, DayOfWeek.Sunday.ToWeekDay());
        // A DayOfWeek value outside 0 to 6 maps to WeekDay.None rather than throwing.
        Assert.Equal(WeekDay.None, ((DayOfWeek)9).ToWeekDay());
        // The expected value is seconds since 1970-01-01 in the given zone: one day after it is
        // 86400. The next line checks the reverse conversion.
        Assert.Equal(86400, new DateTime(1970, 1, 2).GetCppDateTime(TimeZoneInfo.Utc));
        Assert.Equal(new DateTime(1970, 1, 2), 86400.0.ToDateTimeFromCppDateTime(TimeZoneInfo.Utc));

        // 2024-05-15 is a Wednesday; it is the fixed reference for the week, month, cron and
        // holiday checks below.
        var wed = new DateTime(2024, 5, 15, 10, 30, 0);
        // With true the expected Monday (the 13th) has no time of day, while GetSunday keeps 10:30
        // on the 19th.
        Assert.Equal(new DateTime(2024, 5, 13), wed.GetMonday(true));
        Assert.Equal(new DateTime(2024, 5, 19, 10, 30, 0), wed.GetSunday());
        // May has 31 days, so the first and last days of the month are 1 and 31.
        Assert.Equal((1, 31), (wed.GetFirstDayOfMonth().Day, wed.GetLastDayOfMonth().Day));
        // A birthday exactly 30 years before today already counts as age 30.
        Assert.Equal(30, DateTimeUtil.CalcAgeByBirthday(DateOnly.FromDateTime(DateTime.Today.AddYears(-30))));

        var hourly = CrontabSchedule.Parse("0 * * * *");
        // The cron schedule fires at minute 0 of each hour. Looking back from 10:30 with a lower
        // bound one day earlier finds 10:00 and reports true.
        Assert.Equal((new DateTime(2024, 5, 15, 10, 0, 0), true), hourly.GetPreOccurrence(wed, wed.AddDays(-1)));
        // With the lower bound at 10:10 the window holds no full hour, so the start time comes
        // back unchanged, flagged false.
        Assert.Equal((wed, false), hourly.GetPreOccurrence(wed, wed.AddMinutes(-20)));

        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        // The file is written with a UTF-8 byte-order mark. 1 May is listed as an off day, and 11
        // May, a Saturday, is listed as a working day.
        File.WriteAllText(file, "{\"year\":2024,\"papers\":[],\"days\":[{\"name\":\"劳动节\",\"date\":\"2024-05-01\",\"isOffDay\":true},"
            + "{\"name\":\"劳动节\",\"date\":\"2024-05-11\",\"isOffDay\":false}]}", new System.Text.UTF8Encoding(true));
        // The first path does not exist; the lookups below still succeed, so a missing file is
        // skipped and the next one read.
        string[] files = [file + ".missing", file];
        // A listed off day gives 10, and the listed working day on the next line gives 11.
        Assert.Equal(10, NateScarlet_HolidayCn.HolidayOfWeek(new DateTime(2024, 5, 1), files));
        Assert.Equal(11, NateScarlet_HolidayCn.HolidayOfWeek(new DateTime(2024, 5, 11), files));
        // Days not in the file give their weekday counted from Monday as 1, so Wednesday the 15th
        // gives 3 and Sunday the 19th gives 7.
        Assert.Equal((3, 7), (NateScarlet_HolidayCn.HolidayOfWeek(wed, files), NateScarlet_HolidayCn.HolidayOfWeek(new DateTime(2024, 5, 19), files)));
        File.Delete(file);
    }

    [Fact]
    public void C11_EventSuspendRegistries()
    {
        var ctrl = new object();
        // The registry is static and lives for the process; a fresh object as key keeps this fact
        // apart from any other entries.
        var reg = Ext_EventSuspend.EventSuspend;
        reg.Add(ctrl, "Click");
        Assert.True(reg.Contains(ctrl, "Click"));
        Assert.False(reg.Contains(ctrl, "KeyDown"));
        // An empty event name suspends every event of the object: KeyDown, never added by name,
        // now counts as suspended.
        reg.Add(ctrl, "");
        Assert.True(reg.Contains(ctrl, "KeyDown"));
        Assert.True(reg.Remove(ctrl, "Click"));
        // Removing with null clears the catch-all entry added with "", so afterwards Click is no
        // longer reported as suspended.
        Assert.True(reg.Remove(ctrl, null!));
        Assert.False(reg.Contains(ctrl, "Click"));

        Action a = () => { };
        a.Suspend();
        // Two Suspend calls are undone by one Resume, so suspension is a flag and not a count.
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
            // Every curve must start at 0 and end at 1; the 1e-4 tolerance absorbs float rounding.
            Assert.True(Math.Abs(Easer.Evaluate(type, 0f)) < 1e-4f, type + " at 0");
            Assert.True(Math.Abs(Easer.Evaluate(type, 1f) - 1f) < 1e-4f, type + " at 1");
        }
        // InBack dips below zero midway, so values between the ends are not bounded to 0 and 1.
        Assert.True(Easer.Evaluate(EaseType.InBack, 0.5f) < 0);
    }
    /// <summary>
    /// Addr is a property with no initial object and Home is a field, so the mapping facts cover
    /// both members that start null and fields as well as properties.
    /// </summary>
    public class Person { public string Name { get; set; } = ""; public Addr Addr { get; set; } public Addr Home; public int Age; }
    public class Addr { public string City { get; set; } = ""; }

    [Fact]
    public void C3_FromDicAssignsCreatedChild()
    {
        var p = new Person();
        // Addr and Home start null, so FromDic must create each child from its nested dictionary
        // and assign it before filling City.
        p.FromDic((IDictionary<string, object>)"{\"Name\":\"Bob\",\"Addr\":{\"City\":\"Z\"},\"Home\":{\"City\":\"Y\"}}".FromJsonStr());
        Assert.Equal(("Bob", "Z", "Y"), (p.Name, p.Addr?.City, p.Home?.City));
    }
    public class Item { public string Name { get; set; } = ""; public string Upper => Name.ToUpper(); }

    [Fact]
    public void C3_FromDicSkipsReadOnlyProperties()
    {
        var copy = new Item();
        // FromDic must set Name from the dictionary without failing on the getter-only Upper, so
        // the copy computes "A" from "a".
        copy.FromDic(new Item { Name = "a" }.ToDic()!);
        Assert.Equal("A", copy.Upper);
    }

    [Fact]
    public void C9_MapReadsASingleUseSourceOnce()
    {
        using var source = new System.Collections.Concurrent.BlockingCollection<int> { 1, 2, 3 };
        source.CompleteAdding();
        // A consuming enumerable removes items as it yields them, so a second pass would be empty;
        // getting all three results shows Map reads the source once.
        Assert.Equal([10, 20, 30], source.GetConsumingEnumerable().Map(x => x * 10));
    }

    [Fact]
    public void C9_EventArgsListChangedKeepsIndexOrder()
    {
        // With two indexes the third argument is OldIndex and the fourth NewIndex: 1 and 3 here.
        var e = new EventArgsListChanged<string>("x", ListChangedType.ItemMoved, 1, 3);
        Assert.Equal((1, 3), (e.OldIndex, e.NewIndex));
    }

    [Fact]
    public void C9_DictionaryIndexerReplacesEntry()
    {
        var d = new Gardavia.Collections.Dictionary<string, int, string>();
        d.Add("a", 1, "x");
        // Assigning through the indexer replaces the whole entry for "a" (Value1 becomes 2)
        // without adding a second key.
        d["a"] = new Gardavia.Collections.KeyValuePair<string, int, string> { Key = "a", Value1 = 2 };
        Assert.Equal((2, 1), (d["a"].Value1, d.Keys.Count));
    }

    [Fact]
    public void C10_SuspendFlagsLastOneChange()
    {
        var p = new NotifyChangeProperty<int>("P");
        int changing = 0, changed = 0;
        // Returning false from Changing lets the change go ahead, since every assignment below is
        // stored.
        p.Changing += (_, _, _) => { changing++; return false; };
        p.Changed += (_, _, _) => changed++;
        // Each suspend flag silences its event for the next assignment only. Counts (changing,
        // changed) run 0/1 after Value=1, 1/2 after 2, 2/2 after 3 (Changed silenced), and 3/3
        // after 4.
        p.ChangingSuspend = true;
        p.Value = 1;
        Assert.Equal((0, 1), (changing, p.Value));
        p.Value = 2;
        p.ChangedSuspend = true;
        p.Value = 3;
        p.Value = 4;
        Assert.Equal((3, 3, 4), (changing, changed, p.Value));
    }

    /// <summary>
    /// Read returns at most 4 bytes per call, so the 10 bytes arrive as reads of 4, 4 and 2.
    /// </summary>
    class ChunkStream(byte[] data) : MemoryStream(data)
    {
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 4));
    }

    [Fact]
    public void C12_SaveToFileReadsEveryChunk()
    {
        var path = Path.GetTempFileName();
        byte[] data = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10];
        // The file only matches if SaveToFile keeps reading until Read returns 0, not trusting one
        // Read to fill its buffer.
        new ChunkStream(data).SaveToFile(path);
        Assert.Equal(data, File.ReadAllBytes(path));
        File.Delete(path);
    }

    [Fact]
    public void C13_RandomSkipsEmptySubRanges()
    {
        // Excluding the adjacent 8003 and 8004 leaves an open sub-range between them that holds no
        // integer; the draws must never land there.
        var ports = new MathRange<int> { Min = 8000, Max = 8010, IncludeMax = true };
        var longs = new MathRange<long> { Min = 0, Max = 2 };
        // 200 draws make it likely that a wrongly allowed value would turn up.
        for (int i = 0; i < 200; i++)
        {
            var v = RandomNum.RandomInt(ports, [8003, 8004]);
            Assert.True(v >= 8000 && v <= 8010 && v != 8003 && v != 8004, v.ToString());
            // In [0,2) with 1 excluded, the part after 1 holds no integer, so every draw must be
            // 0; the long version below behaves the same.
            Assert.Equal(0, RandomNum.RandomInt(new MathRange<int> { Min = 0, Max = 2 }, [1]));
            Assert.Equal(0L, RandomNum.RandomLong(longs, [1L]));
        }
    }
    [Fact]
    public void C2_TypeAndEnumLookupByName()
    {
        Assert.Equal(typeof(DayOfWeek), TypeParser.TryGetType("System.DayOfWeek"));
        // An unknown type name gives null instead of an exception.
        Assert.Null(TypeParser.TryGetType("No.Such.Type"));
        Assert.True(TypeParser.IsKeyword("int"));
        // "int" counts as a C# keyword but "Int32" does not; the keyword still resolves to
        // System.Int32 below.
        Assert.False(TypeParser.IsKeyword("Int32"));
        // GetValue looks up an enum member by name in the named type: Friday gives 5, and an
        // unknown name gives null.
        Assert.Equal(5, "Friday".GetValue("System.DayOfWeek"));
        Assert.Null("Someday".GetValue("System.DayOfWeek"));
        Assert.Equal(typeof(int), TypeParser.TryGetType("int"));

        var cache = TypeCache.Instance;
        Assert.Same(cache, TypeCache.Instance);
        Assert.Equal(typeof(Exception), cache.GetType("System.Exception"));
        // The second argument is an assembly file to search for the type.
        Assert.Equal(typeof(FactAttribute), cache.GetType("Xunit.FactAttribute", typeof(FactAttribute).Assembly.Location));
        // AddType registers an alias that GetType then resolves like a real type name.
        cache.AddType("C2.Alias", typeof(int));
        Assert.Equal(typeof(int), cache.GetType("C2.Alias"));
    }

    [Fact]
    public void C3_ObjectToDictionaryAndBack()
    {
        // An empty string counts as DBNull-like but not as null, while DBNull.Value counts as
        // null.
        Assert.True("".LikeDBNull() && DBNull.Value.IsNull() && !"".IsNull());
        // HasMean is false for an empty array, false and an empty string, and true for an array
        // with an item.
        Assert.False(Array.Empty<int>().HasMean() || false.HasMean() || "".HasMean());
        Assert.True(new[] { 1 }.HasMean());

        var p = new Person { Name = " Bob ", Addr = new Addr { City = "Z" }, Age = 3 };
        // With ApplyTrim, " Bob " is stored as "Bob", Age stays the int 3, and the nested Addr
        // becomes a nested dictionary.
        var dic = p.ToDic(ApplyTrim: true)!;
        Assert.Equal(("Bob", 3, "Z"), (dic["Name"], dic["Age"], ((IDictionary<string, object>)dic["Addr"])["City"]));
        dynamic dyn = p.ToDynamic()!;
        Assert.Equal("Z", (string)dyn.Addr.City);

        var q = new Person { Addr = new Addr() };
        // FromDynamic copies back the untrimmed " Bob " because ToDynamic was not asked to trim.
        q.FromDynamic((ExpandoObject)dyn);
        Assert.Equal((" Bob ", "Z", 3), (q.Name, q.Addr.City, q.Age));
        q.SetPropertyValue("Name", "Ann");
        // Age is a field, yet SetProperty_M sets it to 7, so fields are reached by name too.
        Delegates.SetProperty_M(q, "Age", 7);
        // An unknown member name yields null in its place instead of failing.
        Assert.Equal(new object?[] { "Ann", null }, q.GetPropertyValues(["Name", "Nope"]));
        Assert.Equal(7, q.Age);

        var exp = new ExpandoObject();
        // The dotted path creates the levels a and b on the way down to set c.
        exp.SetInTree("a.b.c", 1);
        Assert.True(exp.ContainsInTree("a.b.c"));
        // A missing middle level makes ContainsInTree false, and a missing leaf makes GetInTree
        // return null.
        Assert.False(exp.ContainsInTree("a.x.c"));
        Assert.Equal(1, exp.GetInTree("a.b.c"));
        Assert.Null(exp.GetInTree("a.b.x"));
    }

    public class Node
    {
        public Node? Next { get; set; }
        public List<int> Items { get; set; } = [1, 2];
        public object Count { get; set; } = 5;
    }

    [Fact]
    public void C3_ToDicSkipsIndexersEndsCyclesKeepsBoxedValues()
    {
        var a = new Node();
        // a.Next.Next is a again, forming a cycle that ToDic must stop.
        a.Next = new Node { Next = a };
        var dic = a.ToDic()!;
        Assert.Equal(5, dic["Count"]);
        // The List<int> is mapped as an object: its Count of 2 is kept and its indexer is left
        // out.
        Assert.Equal(2, ((IDictionary<string, object>)dic["Items"])["Count"]);
        var next = (IDictionary<string, object>)dic["Next"];
        // Following Next goes a, a.Next, then a again; that repeated a has its own Next as null,
        // which ends the cycle.
        Assert.Null(((IDictionary<string, object>)next["Next"])["Next"]);
        // A boxed int? of 5 yields the value 5 and type int, and null yields null for both.
        Assert.Equal(((object)5, typeof(int)), ((object)(int?)5).GetOriginValueInNullable());
        Assert.Equal(((object?)null, (Type?)null), ((object)null!).GetOriginValueInNullable());
    }

    [Fact]
    public void C4_JsonHelpers()
    {
        var o = (IDictionary<string, object>)"{\"a\":[1,{\"b\":\"x\"}],\"c\":null}".FromJsonStr();
        var list = (IList<object>)o["a"];
        // Numbers come back as long (1L), objects as IDictionary, arrays as IList<object>, and
        // JSON null as null.
        Assert.Equal((1L, "x"), (list[0], ((IDictionary<string, object>)list[1])["b"]));
        Assert.Null(o["c"]);

        var p = new Person { Name = "A", Addr = new Addr { City = "Z" } };
        // The expected text puts the fields Home and Age before the properties Name and Addr, and
        // writes the null Home as null.
        Assert.Equal("{\"Home\":null,\"Age\":0,\"Name\":\"A\",\"Addr\":{\"City\":\"Z\"}}", p.ToJsonStr());
        var clone = p.DeepCloneByJson();
        // The JSON round trip gives a separate Addr object holding the same City.
        Assert.NotSame(p.Addr, clone.Addr);
        Assert.Equal("Z", clone.Addr.City);
    }

    [Fact]
    public void C5_ReflectionNames()
    {
        Assert.True(typeof(int?).IsNullable());
        // The nested class name is joined to its declaring class with a dot, without the
        // namespace.
        Assert.Equal("CoreTests.Person", typeof(Person).GetClassName());
        Func<int> f = () => 1;
        Assert.True(f.Method.IsAnonymous());
        // The lambda's method counts as anonymous, yet its name resolves to the namespace, the
        // class and the enclosing test method.
        Assert.Equal(("Tests", "CoreTests", nameof(C5_ReflectionNames)), f.Method.GetMethodName());
        Assert.Equal("Tests", f.Method.DeclaringType!.GetNameSpace());
        Assert.Equal(typeof(string), typeof(Func<int, string>).GetDelegateReturnType());
        Assert.Equal([typeof(int)], typeof(Func<int, string>).GetDelegateParameterTypes());
        // A type that is not a delegate throws ArgumentException.
        Assert.Throws<ArgumentException>(() => typeof(string).GetDelegateReturnType());
        Assert.True(typeof(NateScarlet_HolidayCn).GetMethod("HolidayOfWeek", [typeof(DateTime)])!.IsAsync());
        // Fields and properties are returned separately, each in declaration order.
        Assert.Equal(["Home", "Age"], typeof(Person).GetAllFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Keys);
        Assert.Equal(["Name", "Addr"], typeof(Person).GetAllProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Keys);
        // An ASCII comma becomes a full-width comma, so a name cannot split a CSV cell.
        Assert.Equal("a，b", Ext_Reflection.FomatNameForCSV("a,b"));
    }

    /// <summary>
    /// Only Red has a Description, so Blue shows the fallback cases; Small has a byte underlying
    /// type for the value-type checks below.
    /// </summary>
    public enum Color { [Description("红")] Red = 1, Blue = 2 }
    public enum Small : byte { A = 1 }

    [Fact]
    public void C7_EnumDisplay()
    {
        Assert.Equal("Red", Color.Red.GetName());
        Assert.Equal(Color.Blue, "Blue".ParseName<Color>());
        // Without a Description attribute the name is used, unless false is passed, which gives
        // null.
        Assert.Equal(("红", "Blue", null), (Color.Red.GetDescription(), Color.Blue.GetDescription(), Color.Blue.GetDescription(false)));
        Assert.Equal([Color.Red, Color.Blue], EnumVisitor<Color>.AsEnumerable());
        Assert.Equal(["1 Red 红", "2 Blue Blue"], new EnumVisitor<Color>().ToList().Select(r => $"{r.Value} {r.Name} {r.Description}"));
        var dt = new EnumVisitor<Color>().ToDataTable();
        // The DataTable Value column holds a long (2L) even for an int enum, and the byte-based
        // Small gives 1L too.
        Assert.Equal(("红", 2L), (dt.Rows[0]["Description"], dt.Rows[1]["Value"]));
        Assert.Equal(1L, new EnumVisitor<Small>().ToDataTable().Rows[0]["Value"]);
        // ToList keeps Value as an int, unlike the DataTable's long.
        Assert.Equal(1, new EnumVisitor<Small>().ToList()[0].Value);
        // The expected formats are the enum name, the date as yyyy-MM-dd HH:mm:ss, and null as an
        // empty string.
        Assert.Equal(("Blue", "2024-01-02 03:04:05", ""), (Color.Blue.ToString_Fast(), new DateTime(2024, 1, 2, 3, 4, 5).ToString_Fast(), ((object?)null).ToString_Fast()));
    }

    [Fact]
    public void C9_SmallCollections()
    {
        var d = new Gardavia.Collections.Dictionary<string, int, string>();
        d.Add("a", 1, "x");
        // SetValue1 on a missing key adds the entry, so Value2 for "b" stays null.
        d.SetValue1("b", 2);
        d.SetValue2("a", "y");
        Assert.Equal((1, "y", 2, null), (d.GetValue1("a"), d.GetValue2("a"), d["b"].Value1, d.GetValue2("b")));
        // Add with a key already present throws ArgumentException rather than replacing the entry.
        Assert.Throws<ArgumentException>(() => d.Add("a", 0, ""));
        d.Remove("b");
        Assert.Equal(["a"], d.Keys);
        Assert.True(d.ContainsKey("a") && !d.ContainsKey("b"));

        var h = new HisQueue<string>();
        // Add takes several items and returns the new count, 4.
        Assert.Equal(4, h.Add("1", "2", "3", "4"));
        // Early gives the oldest items in insertion order, and Lately gives the newest items
        // newest first.
        Assert.Equal(["1", "2"], h.Early(2));
        Assert.Equal(["4", "3"], h.Lately(2));
        // ReserveLately(1) removes and returns all items except the newest one, leaving only "4".
        Assert.Equal(["1", "2", "3"], h.ReserveLately(1));
        Assert.Equal(["4"], h.Values);
        var hc = new HisQueue<int>();
        // All 20000 parallel adds must be counted, so concurrent Add loses no items.
        Parallel.For(0, 20000, i => hc.Add(i));
        Assert.Equal(20000, hc.Count);

        var root = new TreeNode<string> { Data = "r", LayerNo = 1 };
        var a = new TreeNode<string> { Data = "a", LayerNo = 2 };
        a.Children.Add(new TreeNode<string> { Data = "c", LayerNo = 3 });
        root.Children.AddRange([a, new TreeNode<string> { Data = "b", LayerNo = 2 }]);
        var walk = new List<string>();
        // The depth-first walk visits r, a, c, b with a running index 0 to 3 and returns the root,
        // so the breadth-first walk chains on and visits by layer: r, a, b, c.
        root.Walk_Depth((n, i) => walk.Add(n.Data + i)).Walk_Breadth((n, i) => walk.Add(n.Data + i));
        Assert.Equal(["r0", "a1", "c2", "b3", "r0", "a1", "b2", "c3"], walk);
        // Leaves are nodes without children, listed in depth-first order: c, then b.
        Assert.Equal(["c", "b"], root.GetLeafs().Select(n => n.Data));

        var al = new ArrayList();
        // Reset fills the non-generic list by converting 1 and 2, giving "n1" and "n2".
        Gardavia.Collections.Ext_IList.Reset<string, int>(al, new[] { 1, 2 }, i => "n" + i);
        // "n1" is already present so it is skipped, while "n3" is appended.
        al.AddUnique("n1");
        al.AddUnique("n3");
        Assert.Equal(["n1", "n2", "n3"], al.Cast<string>());
        Assert.True(((IEnumerable)al).Contains("n3"));
        // An index past the end wraps around: with 3 items, 4 becomes 1, which is "n2".
        Assert.Equal("n2", al.Cast<string>().ToList().IndexOf_ByCycle(4));
        var coll = new ObservableCollection<int> { 3, 1, 2 };
        coll.Sort();
        Assert.Equal([1, 2, 3], coll);
        // Reset replaces the contents with the converted items in their given order, 5 then 4.
        coll.Reset(new[] { "5", "4" }, int.Parse);
        Assert.Equal([5, 4], coll);
        // Three items with argument 2 come back as four, the extra slot holding the default 0.
        Assert.Equal([1, 2, 3, 0], new[] { 1, 2, 3 }.ToFixedList(2));
        // A selector returning null drops that item: "x" fails to parse and is left out.
        Assert.Equal([1, 3], new[] { "1", "x", "3" }.Map(s => int.TryParse(s, out var n) ? (int?)n : null));
        var e = new EventArgsListChanged<string>("x", ListChangedType.ItemAdded, 2);
        Assert.Equal(("x", 2, -1), (e.Item, e.NewIndex, e.OldIndex));
    }

    class Entity : NotifyPropertyChange
    {
        public NotifyChangeProperty<string> Name { get; }
        /// <summary>
        /// Name is bound to its owning entity, so its changes surface as the entity's
        /// PropertyChanging and PropertyChanged below.
        /// </summary>
        public Entity() => Name = new("Name", this);
    }

    [Fact]
    public void C10_ChangeNotifyingCollectionsAndProperties()
    {
        var list = new NotifyChangeList<int>();
        var log = new List<string>();
        // Any change that inserts a negative value is cancelled, so Add(-1) leaves the list as it
        // was and logs nothing.
        list.ListChanging += e => e.Cancel = e.Inserted.Any(i => i.Value < 0);
        list.ListChanged += e => log.Add($"{e.ChangeType}:{string.Join(",", e.Inserted.Select(i => i.Index))}/{string.Join(",", e.Deleted.Select(i => i.Index))}");
        list.AddRange([1, 2]);
        list.Add(-1);
        list.Insert(1, 5);
        // Trace: AddRange logs indexes 0,1 and Insert at 1 gives [1,5,2]; replacing index 0 gives
        // [9,5,2] and reports 0 as both inserted and deleted.
        list[0] = 9;
        // RemoveAll takes 9 and 5 in a single event with indexes 0 and 1, leaving [2] for Remove.
        Assert.Equal(2, list.RemoveAll(x => x > 4));
        list.Remove(2);
        Assert.Empty(list);
        Assert.Equal(["ItemAdded:0,1/", "ItemAdded:1/", "ItemChanged:0/0", "ItemDeleted:/0,1", "ItemDeleted:/0"], log);

        var q = new NotifyChangeQueue<int>();
        var cq = new NotifyChangeConcurrentQueue<int>();
        int qEvents = 0;
        q.ListChanged += _ => qEvents++;
        cq.ListChanged += _ => qEvents++;
        // Reset changes are cancelled on the concurrent queue, so Clear leaves 2 in it for
        // TryDequeue.
        cq.ListChanging += e => e.Cancel = e.ChangeType == ListChangedType.Reset;
        q.Enqueue(1);
        cq.Enqueue(2);
        cq.Clear();
        // The second Dequeue on the now-empty queue gives the default 0 instead of throwing.
        Assert.Equal((1, 0, true, 2), (q.Dequeue(), q.Dequeue(), cq.TryDequeue(out var r), r));
        // The four counted events match the two enqueues and the two dequeues that took an item,
        // which leaves none for the cancelled Clear or the empty Dequeue.
        Assert.Equal(4, qEvents);

        var ent = new Entity();
        var seen = new List<string>();
        // "bad" is cancelled at the entity level, so Name keeps "a" and nothing is recorded for
        // that attempt.
        ent.PropertyChanging += (_, e) => e.Cancel = (string?)e.NewValue == "bad";
        ent.PropertyChanged += (_, e) => seen.Add($"{e.PropertyName}:{e.OriginalValue}>{e.NewValue}");
        ent.Name.Value = "a";
        ent.Name.Value = "bad";
        // "All" suspends PropertyChanged for every property: "b" is stored but not seen, so only
        // the change from "" to "a" is recorded.
        ent.EventSuspend_PropertyChanged("All");
        ent.Name.Value = "b";
        Assert.Equal(["Name:>a"], seen);
        Assert.Equal("b", ent.Name.Value);
    }

    [Fact]
    public void C10_ConcurrentDequeueReportsTheRemovedItem()
    {
        var cq = new NotifyChangeConcurrentQueue<int>();
        for (int i = 0; i < 20000; i++) cq.Enqueue(i);
        // Each thread keeps what the event reported in its own slot. A mismatch means the event
        // reported another thread's item or was raised on another thread.
        var reported = new ThreadLocal<int>();
        cq.ListChanged += e => reported.Value = e.Deleted[0].Value;
        int wrong = 0;
        Parallel.For(0, 4, _ =>
        {
            while (cq.TryDequeue(out var r))
                if (reported.Value != r) Interlocked.Increment(ref wrong);
        });
        // Across 20000 items taken by four threads, every reported item must equal the item that
        // thread dequeued.
        Assert.Equal(0, wrong);
    }

    [Fact]
    public void C12_SaveStreamToFile()
    {
        var path = Path.GetTempFileName();
        var ms = new MemoryStream([7, 8, 9]);
        ms.Position = 2;
        // The stream sits at position 2, yet all three bytes are saved, and the position is left
        // at 0 afterwards.
        ms.SaveToFile(path);
        Assert.Equal([7, 8, 9], File.ReadAllBytes(path));
        Assert.Equal(0L, ms.Position);
        File.Delete(path);
    }

    [Fact]
    public void C13_RangesRandomsAndBytes8()
    {
        var r = new MathRange<int> { Min = 0, Max = 10 };
        var parts = r.ExcludeValues([0, 5]);
        // Excluding 0 and 5 from [0,10) gives (0,5) and (5,10): 0 is dropped by opening the left
        // end, and 5 splits the range with open ends on both sides.
        Assert.Equal("(0,5) (5,10)", string.Join(" ", parts.Select(x => $"{(x.IncludeMin ? '[' : '(')}{x.Min},{x.Max}{(x.IncludeMax ? ']' : ')')}")));
        Assert.True(r.IncludeMin);
        // Min equal to Max counts as at most one value.
        Assert.True(new MathRange<int> { Min = 3, Max = 3 }.Is最多一个值);
        var copy = new[] { r }.CopyRangeList()[0];
        Assert.True(copy != r && copy.Min == 0 && copy.Max == 10);
        for (int i = 0; i < 50; i++)
        {
            // (3,7] holds the integers 4 to 7.
            Assert.InRange(RandomNum.RandomInt(new MathRange<int> { Min = 3, Max = 7, IncludeMin = false, IncludeMax = true }), 4, 7);
            // The upper bound is excluded, so RandomLong(5, 6) always returns 5.
            Assert.InRange(RandomNum.RandomLong(5, 6), 5, 5);
            Assert.InRange(RandomNum.RandomDouble(new MathRange<double> { Min = 2, Max = 6 }, [4]), 2, 6);
            Assert.InRange(RandomNum.RandomFloat(2f, 6f), 2f, 6f);
            Assert.InRange(RandomNum.RandomDecimal(new MathRange<decimal> { Min = 1, Max = 2 }), 1m, 2m);
        }
        // A range whose Min equals its Max yields that value, 9.
        Assert.Equal(9, RandomNum.RandomInt(new MathRange<int> { Min = 9, Max = 9 }));

        Bytes8 b = 1.5;
        // Bytes8 holds 8 bytes: from 1.5 the long cast gives the raw IEEE bit pattern of the
        // double, while the double and float casts give 1.5.
        Assert.Equal((1.5, BitConverter.DoubleToInt64Bits(1.5), 1.5f), ((double)b, (long)b, (float)b));
        // Equality compares bits: 0.0 and -0.0 differ in the sign bit, so they are unequal here
        // although equal as doubles.
        Assert.True((Bytes8)5L == (Bytes8)5L && (Bytes8)0.0 != (Bytes8)(-0.0));
    }

    [Fact]
    public void C15_EventArgsAndExceptionWrapper()
    {
        var e = new EventArgsIndex();
        // A new EventArgsIndex has Index -2 and Checked false.
        Assert.Equal((-2, false), (e.Index, e.Checked));
        e.Checked = true;
        // After Checked is set, PIns holds two entries.
        Assert.Equal((true, 2), (e.Checked, e.PIns.Count));
        e.Index = -5;
        // -5 comes back as -2, while 3 below is kept as given.
        Assert.Equal(-2, e.Index);
        e.Index = 3;
        Assert.Equal(3, e.Index);
        var t = new EventArgsText { Text = "hi" };
        t.SetItem(3, 1);
        // SetItem(3, 1) leaves Text unchanged and PIns with four entries.
        Assert.Equal(("hi", 4), (t.Text, t.PIns.Count));

        var ex = new InvalidOperationException("outer", new ArgumentException("inner"));
        var w = new ExceptionWraper(ex);
        // OriginalException is the innermost exception, here the ArgumentException.
        Assert.IsType<ArgumentException>(w.OriginalException);
        // Messages are listed from the outer exception inward.
        Assert.Equal(["outer", "inner"], w.GetMessageList());
        // With true, the first entry holds the message, a line break, and further text on later
        // lines.
        Assert.StartsWith("outer" + Environment.NewLine, ExceptionWraper.GetMessageList(ex, true)[0]);
        w.Level = 3;
        // A Level of 3 set through one wrapper is also what a fresh wrapper around the inner
        // exception reports.
        Assert.Equal(3, new ExceptionWraper(ex.InnerException!).Level);
    }

    /// <summary>
    /// NoInlining keeps WhoCalls as its own stack frame, so the calling method it reports is the
    /// test method.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static System.Reflection.MethodBase WhoCalls() => Util.GetCallingMethod();

    [Fact]
    public void C16_SmallUtilities()
    {
        // The pair comes back swapped: (3, 5) gives (5, 3).
        Assert.Equal((5, 3), Util.ExchangeValue(3, 5));
        Assert.True(Util.IsEquals(null!, null!) && Util.IsEquals(1, 1));
        // The values must share a type: int 1 and long 1 are unequal, and null equals only null.
        Assert.False(Util.IsEquals(1, 1L) || Util.IsEquals(null!, "a"));
        Assert.Equal(nameof(C16_SmallUtilities), WhoCalls().Name);
    }

    [Fact]
    public void C17_ProbeDirsResolveAssemblies()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var name = "Probe" + Guid.NewGuid().ToString("N");
        // A one-type assembly is built and saved as a dll only inside the temp folder, so it can
        // be found only by probing there.
        var ab = new System.Reflection.Emit.PersistedAssemblyBuilder(new System.Reflection.AssemblyName(name), typeof(object).Assembly);
        ab.DefineDynamicModule(name).DefineType(name + ".T", System.Reflection.TypeAttributes.Public).CreateType();
        ab.Save(Path.Combine(dir, name + ".dll"));

        // Probe folders are separated by semicolons, and the first one does not exist, so probing
        // must skip it. The context is collectible so Unload below can release it.
        var alc = new System.Runtime.Loader.AssemblyLoadContext("C17", true).SetProbeDirs("nothing-here;" + dir);
        var asm = alc.LoadFromAssemblyName(new System.Reflection.AssemblyName(name));
        // The assembly resolves from the second probe folder.
        Assert.Equal(Path.Combine(dir, name + ".dll"), asm.Location);
        // A name found in no probe folder throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => alc.LoadFromAssemblyName(new System.Reflection.AssemblyName("Nope" + name)));
        alc.Unload();
    }

    public class Single : ISingleton<Single>
    {
        /// <summary>
        /// Instance comes from GlobalObject's shared store, and Init counts how often it runs.
        /// </summary>
        public static Single Instance => GlobalObject.GetOrAddSingleton<Single>();
        public int Inits;
        public Single Init() { Inits++; return this; }
    }

    [Fact]
    public void C18_PathsAndSingletons()
    {
        var sep = Path.DirectorySeparatorChar;
        Assert.Same(typeof(GlobalObject).Assembly, GlobalObject.TheAssembly);
        Assert.Equal(Environment.ProcessId, GlobalObject.TheProcess.Id);
        // DllFolder is the folder of Gardavia's assembly with a trailing separator; Config, Log
        // and DefaultConfig are subfolders of it.
        Assert.Equal(Path.GetDirectoryName(typeof(GlobalObject).Assembly.Location) + sep, GlobalObject.DllFolder);
        Assert.Equal((GlobalObject.DllFolder + "Config" + sep, GlobalObject.DllFolder + "Log" + sep, GlobalObject.DllFolder + "DefaultConfig" + sep),
            (GlobalObject.ConfigFolder, GlobalObject.LogFolder, GlobalObject.DefaultConfigFolder));
        Assert.EndsWith(sep.ToString(), GlobalObject.EntryFolder);

        var one = Single.Instance;
        Assert.Same(one, GlobalObject.GetOrAddSingleton(() => new Single()));
        Assert.Same(one, Single.Instance);
        // Init ran once although Instance was read twice and a factory was passed in between; the
        // factory's new object is not used.
        Assert.Equal(1, one.Inits);
    }

    public class Single<TTag> : ISingleton<Single<TTag>>
    {
        /// <summary>
        /// Each closed Single&lt;TTag&gt; is its own singleton type, so each tag gives a first call
        /// on a never-used entry.
        /// </summary>
        public static Single<TTag> Instance => GlobalObject.GetOrAddSingleton<Single<TTag>>();
        public Single<TTag> Init() => this;
    }

    [Fact]
    public void C18_ConcurrentFirstCallsShareOneSingleton()
    {
        // A hundred exported classes of the core library serve as tags, giving a hundred fresh
        // singletons to race on.
        foreach (var tag in typeof(object).Assembly.GetExportedTypes().Where(t => t.IsClass && !t.ContainsGenericParameters).Take(100))
        {
            var instance = typeof(Single<>).MakeGenericType(tag).GetProperty("Instance")!;
            var go = false;
            // Eight long-running tasks spin until go is set, so their first reads of Instance
            // start together rather than one after another.
            var got = Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() => { while (!Volatile.Read(ref go)) { } return instance.GetValue(null); }, TaskCreationOptions.LongRunning)).ToArray();
            Volatile.Write(ref go, true);
            // Distinct must leave exactly one object, so all eight racing first calls received the
            // same instance.
            Assert.Single(Task.WhenAll(got).Result.Distinct());
        }
    }
}
