/*
 * Exercises database helper extensions with xUnit facts: conversions among DbType, SqlDbType,
 * MySQL and Oracle type enums and CLR types; writing and parsing SQL literals; ADO.NET helpers,
 * file bootstrap and EF6 batch execution against real SQLite files; connection-string builders,
 * checked by round-tripping each string through its own driver; and DataTable utilities. Each test
 * instance gets its own temp directory in the dir field, and Dispose removes it, so SQLite files
 * from different tests never collide. Facts that open SQLite connections use X64Fact, which skips
 * them when the process is not x64.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Xml;
using Gardavia.ConnectionStrings;
using Gardavia.DB;
using Gardavia.DB.MsSql;
using Gardavia.DB.SQLite;
using Gardavia.Extension;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using SqlBuilder = System.Data.SqlClient.SqlConnectionStringBuilder;
using SQLiteCS = Gardavia.ConnectionStrings.SQLite.SQLiteConnection;

namespace Tests;

/// <summary>System.Data.SQLite.Core 1.0.115.5 ships its native SQLite for x64 only.</summary>
public sealed class X64FactAttribute : FactAttribute
{
    public X64FactAttribute()
    {
        // A non-null Skip makes xUnit report the fact as skipped instead of running it, so the
        // check runs once when the attribute is built.
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
            Skip = "System.Data.SQLite.Core 1.0.115.5 ships its native SQLite library for x64 only";
    }
}

public class DataTests : IDisposable
{
    public class SQLiteEfConfig : DbConfiguration
    {
        public SQLiteEfConfig()
        {
            // The invariant name registered here must match the one the SQLite EF6 provider
            // reports, or EF cannot resolve provider services for SQLite connections.
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            // EF6 provider services come from the SQLite EF6 factory through its
            // IServiceProvider.GetService lookup, cast to DbProviderServices.
            SetProviderServices("System.Data.SQLite", (DbProviderServices)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            // A null initializer turns off EF's database creation and model checks, so tests
            // create their own tables with raw SQL.
            SetDatabaseInitializer<SQLiteEfContext>(null);
        }
    }

    [DbConfigurationType(typeof(SQLiteEfConfig))]
    public class SQLiteEfContext(DbConnection cnn) : DbContext(cnn, true);

    public class Item
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public int? Age { get; set; }
    }

    /// <summary>
    /// xUnit builds a new class instance for each fact, so each test gets a fresh, uniquely named
    /// directory under the temp path.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gdv-data-" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose()
    {
        // An IOException, such as a database file still held open, leaves the directory behind
        // instead of failing the test run.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>
    /// Writes the table as a tree under a throwaway &lt;r/&gt; root and returns the root's
    /// OuterXml, so assertions compare the whole markup, including element nesting and attribute
    /// order.
    /// </summary>
    static string Xml(DataTable dt, IList<string>? cols, string key, string parent)
    {
        var xd = new XmlDocument();
        xd.LoadXml("<r/>");
        dt.WriteToTreeXE(cols, key, parent, xd.DocumentElement!);
        return xd.DocumentElement!.OuterXml;
    }

    [Fact]
    public void D1_TypeMappingsEachWay()
    {
        // The tuple form checks mappings in both directions with a single assertion, and a failure
        // shows every expected and actual value together.
        Assert.Equal((typeof(decimal), DbType.Guid), (DbType.Currency.ConvertToCSType(), typeof(Guid).ConvertToDbType()));
        Assert.Equal((SqlDbType.DateTime2, DbType.Currency, SqlDbType.DateTime2, typeof(TimeSpan)),
            (DbType.DateTime2.ConvertToSqlDbType(), SqlDbType.SmallMoney.ConvertToDbType(), typeof(DateTime).ConvertToSqlDbType(), SqlDbType.Time.ConvertToCSType()));
        Assert.Equal((MsSqlType.@float, typeof(double)), (typeof(float).GetMsSqlType(), MsSqlType.@float.GetCSType()));
        Assert.Equal((MySqlDbType.UByte, DbType.SByte, MySqlDbType.VarChar, typeof(ulong)),
            (DbType.Byte.ConvertToMySqlDbType(), MySqlDbType.Byte.ConvertToDbType(), typeof(string).ConvertToMySqlDbType(), MySqlDbType.UInt64.ConvertToCSType()));
        Assert.Equal((OracleDbType.TimeStampTZ, DbType.DateTime2, OracleDbType.IntervalDS, typeof(byte[])),
            (DbType.DateTimeOffset.ConvertToOracleDbType(), OracleDbType.TimeStamp.ConvertToDbType(), typeof(TimeSpan).ConvertToOracleDbType(), OracleDbType.Blob.ConvertToCSType()));
    }

    [Fact]
    public void D1_TimestampDecimalAndRealReadAsTheirValueTypes()
    {
        Assert.Equal((typeof(DateTime), typeof(decimal), typeof(float)),
            (MySqlDbType.Timestamp.ConvertToCSType(), MySqlDbType.NewDecimal.ConvertToCSType(), MsSqlType.real.GetCSType()));
    }

    [Fact]
    public void D1_GuidTimeSetAndNullableTypesMapped()
    {
        Assert.Equal((OracleDbType.Raw, OracleDbType.Raw), (DbType.Guid.ConvertToOracleDbType(), typeof(Guid).ConvertToOracleDbType()));
        Assert.Equal((OracleDbType.Int32, SqlDbType.Int, MsSqlType.@int, MySqlDbType.Int32),
            (typeof(int?).ConvertToOracleDbType(), typeof(int?).ConvertToSqlDbType(), typeof(int?).GetMsSqlType(), typeof(int?).ConvertToMySqlDbType()));
        Assert.Equal((typeof(TimeSpan), typeof(TimeSpan), typeof(string)), (MySqlDbType.Time.ConvertToCSType(), MsSqlType.time.GetCSType(), MySqlDbType.Set.ConvertToCSType()));
    }

    [Fact]
    public void D1_StructuredIsTheDataTableType()
    {
        Assert.Equal(typeof(DataTable), SqlDbType.Structured.ConvertToCSType());
        Assert.Equal(typeof(object), SqlDbType.Udt.ConvertToCSType());
        Assert.Equal(SqlDbType.Structured, typeof(DataTable).ConvertToSqlDbType());
    }

    [Fact]
    public void D2_SqlLiteralsWrittenAndParsed()
    {
        object? v = null;
        var bin = new byte[] { 10, 255 };
        // The expected literals show the rules: Unicode strings get an N prefix and doubled
        // quotes, AnsiString drops the N, bytes become lowercase 0x hex, DBNull becomes NULL, and
        // integers stay bare.
        Assert.Equal(("N'O''Neil'", "'x'", "0x0aff", "NULL", "-12"),
            (((object)"O'Neil").ConvertToSqlON(), "x".ConvertToSqlON(DbType.AnsiString), ((object)bin).ConvertToSqlON(), ((object)DBNull.Value).ConvertToSqlON(), ((object)-12L).ConvertToSqlON()));
        var dt = new DataTable();
        dt.Columns.Add("a", typeof(int));
        dt.Columns.Add("b");
        dt.Rows.Add(1, "x");
        dt.Rows.Add(2, null);
        // The export is the prefix followed by comma-separated row tuples and a closing semicolon,
        // with a null in the string column written as NULL.
        Assert.Equal("I(1,N'x'),(2,NULL);", dt.ExportSql("I"));
        Assert.True("N'it''s'".TryParseSqlON(ref v) && "it's".Equals(v));
        Assert.True("0x0aff".TryParseSqlON(ref v) && bin.SequenceEqual((byte[])v));
        // Surrounding spaces are tolerated, and integers parse as long, so the result is compared
        // with 42L rather than 42.
        Assert.True(" 42 ".TryParseSqlON(ref v) && 42L.Equals(v));
        Assert.True("NULL".TryParseSqlON(ref v) && v is null);
        // An unquoted word that is neither NULL, hex nor a number is rejected.
        Assert.False("abc".TryParseSqlON(ref v));
        Assert.Equal((DbType.String, DbType.Binary, DbType.Object), ("'a'".GuessDbType(), "0x1".GuessDbType(), "x".GuessDbType()));

        Assert.Equal(("N'a''b'", "'a'", "0x0aff", "NULL", "-12"),
            (((object)"a'b").ConvertToMsSqlON(), "a".ConvertToMsSqlON(SqlDbType.VarChar), ((object)bin).ConvertToMsSqlON(), ((object)DBNull.Value).ConvertToMsSqlON(), ((object)-12L).ConvertToMsSqlON()));
        // A row converts to its column values joined by commas, with no parentheses, unlike
        // ExportSql.
        Assert.Equal("1,N'x'", dt.Rows[0].ConvertToMsSqlON());
        Assert.True("N'a''b'".TryParseMsSqlON(ref v) && "a'b".Equals(v));
        Assert.True("0x0aff".TryParseMsSqlON(ref v) && bin.SequenceEqual((byte[])v));
        Assert.True("12".TryParseMsSqlON(ref v) && 12L.Equals(v));
        Assert.True("null".TryParseMsSqlON(ref v) && "NULL".Equals(v));
        Assert.Equal((SqlDbType.VarChar, SqlDbType.Udt), ("'a'".GuessSqlDbType(), "x".GuessSqlDbType()));

        // Trace: the quote is doubled, the semicolon is dropped, and the GO line is removed while
        // its line breaks stay, which leaves two newlines between b and c.
        Assert.Equal("a''b\n\nc", "a'b;\nGO\nc".EraseSqlInjection());
        // With true, the line breaks are removed as well, so the text collapses to a''bc.
        Assert.Equal("a''bc", "a'b;\nGO\nc".EraseSqlInjection(true));
        // The space and the semicolon are both stripped from the name.
        Assert.Equal("mytable", "my table;".AsNameInMsSql());
        Assert.True(Ext_DB.MaybeSqlInjection("a'b"));
    }

    [Fact]
    public void D2_BoolAndByteWrittenAsNumbers()
    {
        // Booleans become 1 or 0, and byte and sbyte values are written as plain numbers, not as
        // hex or quoted text.
        Assert.Equal(("1", "5", "-3"), (((object)true).ConvertToSqlON(), ((object)(byte)5).ConvertToSqlON(), ((object)(sbyte)-3).ConvertToSqlON()));
        var dt = new DataTable();
        dt.Columns.Add("f", typeof(bool));
        dt.Rows.Add(false);
        Assert.Equal("I(0);", dt.ExportSql("I"));
    }

    [Fact]
    public void D2_MsSqlDateTypesQuoted()
    {
        var d = new DateTime(2024, 1, 2);
        var o = new DateTimeOffset(d, TimeSpan.FromHours(8));
        var t = TimeSpan.FromMinutes(90);
        // Dates get three-digit milliseconds, offsets add their +hh:mm suffix, and TimeSpan values
        // are quoted as hh:mm:ss.
        Assert.Equal(("'2024-01-02T00:00:00.000'", "'2024-01-02T00:00:00.000+08:00'", "'01:30:00'"), (((object)d).ConvertToMsSqlON(), ((object)o).ConvertToMsSqlON(), ((object)t).ConvertToMsSqlON()));
        var dt = new DataTable();
        dt.Columns.Add("d", typeof(DateTime));
        dt.Rows.Add(d);
        Assert.Equal("'2024-01-02T00:00:00.000'", dt.Rows[0].ConvertToMsSqlON());
        // A string marked as DateTime2 is quoted as given, not reparsed or reformatted.
        Assert.Equal("'2024-01-02'", "2024-01-02".ConvertToMsSqlON(SqlDbType.DateTime2));
    }

    [Fact]
    public void D2_NumbersAndDatesIgnoreCultureGuidBytesInOrder()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator, so a dot in the output proves that
        // formatting and parsing ignore the current culture.
        System.Globalization.CultureInfo.CurrentCulture = new("de-DE");
        try
        {
            var d = new DateTime(2024, 1, 2, 3, 4, 5);
            Assert.Equal(("1.5", "1.5", "'2024-01-02T03:04:05.000'", "'2024-01-02T03:04:05.000'"),
                (((object)1.5m).ConvertToSqlON(), ((object)1.5).ConvertToMsSqlON(), ((object)d).ConvertToSqlON(), ((object)d).ConvertToMsSqlON()));
            object? v = null;
            Assert.True("1.5".TryParseSqlON(ref v) && 1.5m.Equals(v));
            Assert.True("1.5".TryParseMsSqlON(ref v) && 1.5m.Equals(v));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        var g = Guid.Parse("00112233-4455-6677-8899-aabbccddeeff");
        // Guid.ToByteArray stores the first three groups little-endian, so the conversion must
        // rebuild the Guid from the bytes rather than hex-dump them in order to match its ToString
        // text.
        Assert.Equal($"'{g}'", Ext_DB.ConvertToSqlON(DbType.Guid, g.ToByteArray()));
    }

    [X64Fact]
    public void D3_AdoHelpersOnSQLite()
    {
        using var cnn = new SQLiteConnection(SQLiteCS.GetConnectionString(Path.Combine(dir, "d3.db")));
        cnn.Open_Ensure();
        // The adapter's select command is used later by Fill, and the same adapter creates the
        // command used to build the table.
        var ad = cnn.CreateAdapter("SELECT * FROM t ORDER BY id");
        var cmd = ad.CreateCommand("CREATE TABLE t(id INTEGER PRIMARY KEY, name TEXT)");
        // The command is assigned the connection explicitly before it runs.
        cmd.Connection = cnn;
        cmd.ExecuteNonQuery();
        cmd.CommandText = "INSERT INTO t(id, name) VALUES(@id, @name)";
        cmd.AddParameter("@id", 1);
        cmd.AddParameter("@name", "x", DbType.String);
        cmd.AddParameter("@name", "a", DbType.String, 10);
        // Adding @name a second time replaces the first parameter instead of appending, so the
        // count stays 2 and the row is inserted with name a.
        Assert.Equal(2, cmd.Parameters.Count);
        cmd.ExecuteNonQuery();
        cmd.AddParameter(new SQLiteParameter("@id", 2));
        // This overload binds @name to the source column name with DataRowVersion.Current, and the
        // value is set on the next line before executing.
        cmd.AddParameter(false, "@name", "name", DataRowVersion.Current, DbType.String);
        cmd.Parameters["@name"].Value = "b";
        cmd.ExecuteNonQuery();
        var dt = new DataTable();
        ad.Fill(dt);
        Assert.Equal(["1a", "2b"], dt.Rows.Cast<DataRow>().Select(r => $"{r["id"]}{r["name"]}"));
        // ExecuteCount returns a long, and an empty filter counts every row, which gives 2 here
        // against 1 for name = 'b'.
        Assert.Equal((1L, 2L), (cnn.ExecuteCount("t", "name = 'b'"), cnn.ExecuteCount("t", "")));

        // Setting an existing name through the helper removes the old parameter and appends the
        // new one, which moves @id after @name; a new name such as @x is appended.
        var h = new DbParameterCollectionHelper(cmd.Parameters) { ["@id"] = new SQLiteParameter("@id", 9), ["@x"] = new SQLiteParameter("@x", 1) };
        Assert.Equal(["@name", "@id", "@x"], cmd.Parameters.Cast<DbParameter>().Select(p => p.ParameterName));
        Assert.Equal(9, h["@id"].Value);
        cnn.Close_Ensure();
        Assert.Equal(ConnectionState.Closed, cnn.State);
    }

    [X64Fact]
    public void D4_SQLiteFileAndTableBootstrap()
    {
        var f = Path.Combine(dir, "sub", "m.db");
        // The first call creates the file, including the missing sub directory, and returns true;
        // the second call finds the file and returns false.
        Assert.True(Meta.CreateDBIfNotExists(f));
        Assert.False(Meta.CreateDBIfNotExists(f));
        Meta.CreateTableIfNotExists(f, "k", "CREATE TABLE k(v INTEGER)", "INSERT INTO k VALUES(1)");
        // The repeated call must not run the insert again, which the count of 1 below confirms.
        Meta.CreateTableIfNotExists(f, "k", "CREATE TABLE k(v INTEGER)", "INSERT INTO k VALUES(1)");
        using var cnn = new SQLiteConnection(SQLiteCS.GetConnectionString(f));
        Assert.Equal(1L, cnn.ExecuteCount("k", ""));
    }

    [Fact]
    public void D5_ConnectionStringsOfEveryProductAcceptedByTheirDrivers()
    {
        // An empty database argument yields master as the initial catalog, and host and port are
        // joined as host,port in the data source.
        var ms = Common.GetConnectionString(DBProduct.MsSql, "db1", 1433, "sa", "p", "", "Connect Timeout=5;", "app");
        // Passing the string through SqlConnection makes the driver parse it, so a malformed
        // keyword would throw here instead of passing unnoticed.
        var sql = new SqlBuilder(new System.Data.SqlClient.SqlConnection(ms).ConnectionString);
        Assert.Equal(("db1,1433", "master", "sa", "app", 5), (sql.DataSource, sql.InitialCatalog, sql.UserID, sql.ApplicationName, sql.ConnectTimeout));
        sql = new SqlBuilder(new System.Data.SqlClient.SqlConnection(Gardavia.ConnectionStrings.SQLServer.SqlConnection.GetConnectionString("h", 1, "u", "p", "d", true, "")).ConnectionString);
        Assert.Equal(("h,1", "d", true), (sql.DataSource, sql.InitialCatalog, sql.IntegratedSecurity));
        // With only a host given, the port defaults to 1433.
        Assert.Equal("db1,1433", Ext_MsSql.CreateMsSqlConnection("db1").DataSource);

        var my = new MySqlConnection(Common.GetConnectionString(DBProduct.MySql, "db2", 3307, "root", "p"));
        Assert.Equal(("db2", "mysql"), (my.DataSource, my.Database));
        var myb = new MySqlConnectionStringBuilder(new MySqlConnection(Gardavia.ConnectionStrings.MySql.MySqlConnection.GetConnectionString("h", 3308, "u", "p", "d", "Connection Timeout=4;")).ConnectionString);
        Assert.Equal(("h", 3308u, "d", 4u), (myb.Server, myb.Port, myb.Database, myb.ConnectionTimeout));
        // Without a database argument, this builder writes MySql as the database, unlike the mysql
        // default from Common.GetConnectionString.
        Assert.Equal("MySql", new MySqlConnection(Gardavia.ConnectionStrings.MySql.MySqlConnection.GetConnectionString("h", 1, "u", "p")).Database);
        var myc = Gardavia.ConnectionStrings.MySql.MySqlConnection.CreateConnection("db4");
        Assert.Equal(("db4", "mysql"), (myc.DataSource, myc.Database));

        var ora = new OracleConnection(Common.GetConnectionString(DBProduct.Oracle, "db3", 1521, "scott", "tiger"));
        // The Oracle data source uses the host:port/service form with orcl as the service name.
        Assert.Equal("db3:1521/orcl", ora.DataSource);
        Assert.Equal("db3:1522/orcl", Ext_Oracle.CreateOracleConnection("db3", 1522, "scott", "tiger").DataSource);

        var ef = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder(
            new Gardavia.ConnectionStrings.EF6.EntryConnection { ResName = "M", DBConnectionString = ms, MultipleActiveResultSets = true }.GetConnectionString());
        // The metadata paths are built from ResName, as the csdl, ssdl and msl resources joined by
        // pipes.
        Assert.Equal(("System.Data.SqlClient", "res://*/M.csdl|res://*/M.ssdl|res://*/M.msl"), (ef.Provider, ef.Metadata));
        // MultipleActiveResultSets set on the entry connection must reach the provider string that
        // is embedded in the EF string.
        Assert.True(new SqlBuilder(new System.Data.SqlClient.SqlConnection(ef.ProviderConnectionString).ConnectionString).MultipleActiveResultSets);

        var xl = new DbConnectionStringBuilder { ConnectionString = Gardavia.ConnectionStrings.Excel2007.OleDbConnection.GetConnectionString("a.xlsx", "No", "1", true) };
        // The HDR and IMEX arguments end up in Extended Properties after Excel 12.0 Xml.
        Assert.Equal(("Microsoft.ACE.OLEDB.12.0", "a.xlsx", "Excel 12.0 Xml;HDR=No;IMEX=1"), (xl["Provider"], xl["Data Source"], xl["Extended Properties"]));
        var txt = new DbConnectionStringBuilder { ConnectionString = Gardavia.ConnectionStrings.Textfile.OleDbConnection.GetConnectionString("/data") };
        Assert.Equal(("/data", "text;HDR=Yes;FMT=Delimited(,)"), (txt["Data Source"], txt["Extended Properties"]));
    }

    [X64Fact]
    public void D5_SQLiteConnectionStringOpens()
    {
        var f = Path.Combine(dir, "c.db");
        using var cnn = new SQLiteConnection(new SQLiteCS { FilePath = f }.GetConnectionString());
        cnn.Open();
        Assert.True(File.Exists(f));
        // The version must read 3 from the string that actually opened the file, and a password
        // argument must come out as the Password keyword.
        Assert.Equal(("pw", 3), (new SQLiteConnectionStringBuilder(SQLiteCS.GetConnectionString(f, "pw")).Password, new SQLiteConnectionStringBuilder(cnn.ConnectionString).Version));
    }

    [Fact]
    public void D5_MySqlInstanceStringAcceptedByDriver()
    {
        var cs = new Gardavia.ConnectionStrings.MySql.MySqlConnection { IP = "db9", Port = 3310, Uid = "u", Pwd = "p", DBName = "d", Option = "Connection Timeout=3;" }.GetConnectionString();
        var b = new MySqlConnectionStringBuilder(new MySqlConnection(cs).ConnectionString);
        Assert.Equal(("db9", 3310u, "u", "d", 3u), (b.Server, b.Port, b.UserID, b.Database, b.ConnectionTimeout));
    }

    [Fact]
    public void D6_DataSetUtilities()
    {
        var dt = new List<Item> { new() { Id = 1, Name = "a" }, new() { Id = 2, Name = "b", Age = 30 } }.ConvertToDataTable();
        // A nullable int property gives an int column, and a null Age becomes DBNull.Value rather
        // than an absent value.
        Assert.Equal((typeof(int), DBNull.Value, (object)30), (dt.Columns["Age"]!.DataType, dt.Rows[0]["Age"], dt.Rows[1]["Age"]));
        var dt2 = dt.Copy();
        dt2.Rows[1]["Age"] = 31;
        // EqualsTo compares row values: only Age differs between the second rows after the copy is
        // edited.
        Assert.True(dt.Rows[0].EqualsTo(dt2.Rows[0]) && !dt.Rows[1].EqualsTo(dt2.Rows[1]));
        // ContainsRow also returns, through its out argument, the matching row from the table that
        // was searched.
        Assert.True(dt2.ContainsRow(dt.Rows[0], out var found) && found == dt2.Rows[0]);

        var o = new Item();
        o.ReadPropertiesFromDR(dt.Rows[1]);
        Assert.Equal((2, "b", (int?)30), (o.Id, o.Name, o.Age));
        new Item { Id = 7, Name = "z", Age = 5 }.WritePropertiesToDR(dt2.Rows[0]);
        // WritePropertiesToDR writes properties into the columns in table order: Id, Name, Age.
        Assert.Equal(new object[] { 7, "z", 5 }, dt2.Rows[0].ItemArray);

        var other = new DataTable();
        other.Columns.Add("Id", typeof(long));
        other.Columns.Add("Extra");
        other.Rows.Add(3L, "e");
        // Trace: Id widens from int to long to fit the other table, Extra is added as the fourth
        // column, and the other table's row is appended as the third row.
        var m = dt.MergeBoth(other);
        Assert.Equal((typeof(long), 4, 3), (m.Columns["Id"]!.DataType, m.Columns.Count, m.Rows.Count));
        // Columns that the merged row's source table lacks, Name and Age here, are filled with
        // DBNull.
        Assert.Equal(new object[] { 3L, DBNull.Value, DBNull.Value, "e" }, m.Rows[2].ItemArray);

        var ds = new DataSet();
        var big = ds.Tables.Add("T");
        big.Columns.Add("v", typeof(int));
        for (var i = 0; i < 25; i++) big.Rows.Add(i);
        // Trace for 25 rows with a maximum of 10: T keeps rows 0 to 9, T-1 takes rows 10 to 19 and
        // T-2 takes 20 to 24, so each split table gets a numbered suffix.
        ds.BuildupTabelForMaxrow(10);
        Assert.Equal(["T10", "T-110", "T-25"], ds.Tables.Cast<DataTable>().Select(t => t.TableName + t.Rows.Count));
        Assert.Equal((9, 10, 20), ((int)big.Rows[9][0], (int)ds.Tables["T-1"]!.Rows[0][0], (int)ds.Tables["T-2"]!.Rows[0][0]));

        var tree = new DataTable("n");
        tree.Columns.Add("K", typeof(int));
        tree.Columns.Add("P", typeof(int));
        tree.Rows.Add(1, null);
        tree.Rows.Add(2, 1);
        tree.Rows.Add(3, 9);
        // Row 3 names a parent, 9, that no row has, so it is treated as a root along with row 1,
        // which has no parent.
        Assert.Equal([1, 3], tree.GetRootRows("K", "P").Select(r => (int)r["K"]));
        // Elements take the table name n, and only the listed column K becomes an attribute, so P
        // is not written.
        Assert.Equal("<r><n K=\"1\"><n K=\"2\" /></n><n K=\"3\" /></r>", Xml(tree, ["K"], "K", "P"));
    }

    [Fact]
    public void D6_MergeUpdatesExistingRowsAndAddsNew()
    {
        var dt = new DataTable();
        dt.Columns.Add("Id", typeof(int));
        dt.Columns.Add("Name");
        dt.PrimaryKey = [dt.Columns[0]];
        dt.Rows.Add(1, "old");
        // With a primary key, the item with Id 1 updates the existing row in place and the item
        // with Id 2 is added.
        dt.MergeObservableCollection(new ObservableCollection<Item> { new() { Id = 1, Name = "new" }, new() { Id = 2, Name = "b" } });
        Assert.Equal(["1new", "2b"], dt.Rows.Cast<DataRow>().Select(r => $"{r[0]}{r[1]}"));
    }

    [Fact]
    public void D6_MergeIntoTableWithoutKeyAddsRows()
    {
        var dt = new DataTable();
        dt.Columns.Add("Id", typeof(int));
        // Without a primary key, no matching is done, so two items with the same Id both become
        // rows.
        dt.MergeObservableCollection(new ObservableCollection<Item> { new() { Id = 1 }, new() { Id = 1 } });
        Assert.Equal(2, dt.Rows.Count);
        var to = dt.Clone();
        to.Rows.Add(9);
        // The clone has no primary key either, so Id counts as a non-primary column and is copied,
        // which overwrites 9 with 1.
        dt.Rows[0].CopytoNonPrimary(to.Rows[0]);
        Assert.Equal(1, to.Rows[0]["Id"]);
    }

    [Fact]
    public void D6_TreeWithStringKeys()
    {
        var dt = new DataTable("n");
        dt.Columns.Add("K");
        dt.Columns.Add("P");
        dt.Rows.Add("a", null);
        dt.Rows.Add("b", "a");
        dt.Rows.Add("c", "x");
        // String keys follow the same rules: c points to a missing parent x and is returned as a
        // root.
        Assert.Equal(["a", "c"], dt.GetRootRows("K", "P").Select(r => (string)r["K"]));
        Assert.Equal("<r><n K=\"a\"><n K=\"b\" /></n><n K=\"c\" /></r>", Xml(dt, ["K"], "K", "P"));
    }

    [X64Fact]
    public void D7_EfBatchSqlOnSQLite()
    {
        using var ctx = new SQLiteEfContext(new SQLiteConnection(SQLiteCS.GetConnectionString(Path.Combine(dir, "ef.db"))));
        ctx.Database.ExecuteSqlCommand("CREATE TABLE t(id INTEGER PRIMARY KEY, n TEXT)");
        // The list overload runs each statement with its own parameter array, so @i and @n can
        // repeat, and it returns the sum of the affected rows.
        var n = ctx.Database.ExecuteSqlCommand(new List<Tuple<string, DbParameter[]>>
        {
            Tuple.Create("INSERT INTO t VALUES(@i, @n)", new DbParameter[] { new SQLiteParameter("@i", 1), new SQLiteParameter("@n", "a") }),
            Tuple.Create("INSERT INTO t VALUES(@i, @n)", new DbParameter[] { new SQLiteParameter("@i", 2), new SQLiteParameter("@n", "b") }),
            Tuple.Create("UPDATE t SET n = n || @s", new DbParameter[] { new SQLiteParameter("@s", "!") }),
        });
        // Trace: two inserts of one row each plus an update touching both rows gives 1 + 1 + 2 =
        // 4.
        Assert.Equal(4, n);
        // The || operator concatenates text in SQLite, so the update appended ! to each name.
        Assert.Equal(["a!", "b!"], ctx.Database.SqlQuery<string>("SELECT n FROM t ORDER BY id").ToArray());
    }

    [Fact]
    public void D8_MsSqlColumnDdl()
    {
        string Ddl(MsSqlType t, int len, int scale = 0) =>
            new MsSqlColumn { ColumnName = "c", MsSqlType = t, Length = len, Scale = scale }.GetColumnDefineString();
        Assert.Equal("[c] decimal(10,2)", Ddl(MsSqlType.@decimal, 10, 2));
        // Float precision above 53 is capped to 53.
        Assert.Equal("[c] float(53)", Ddl(MsSqlType.@float, 60));
        // A zero length on datetime2 gives the default precision 7.
        Assert.Equal("[c] datetime2(7)", Ddl(MsSqlType.datetime2, 0));
        Assert.Equal("[c] varchar(50)", Ddl(MsSqlType.varchar, 50));
        // An nvarchar length above 4000 becomes max.
        Assert.Equal("[c] nvarchar(max)", Ddl(MsSqlType.nvarchar, 5000));
        Assert.Equal("[c] int", Ddl(MsSqlType.@int, 0));
        // A zero char length gives 8000, binary above 8000 is capped to 8000, and nchar above 4000
        // is capped to 4000 rather than switching to max as nvarchar does.
        Assert.Equal(("[c] char(8000)", "[c] binary(8000)", "[c] nchar(4000)"), (Ddl(MsSqlType.@char, 0), Ddl(MsSqlType.binary, 9000), Ddl(MsSqlType.nchar, 5000)));
        Assert.Equal(MsSqlType.datetime2, (MsSqlType)MsSqlTypeParser.FromName("DateTime2").MsSqlType);
        // Name lookup ignores case and also accepts C# type names, so long maps to bigint.
        Assert.Equal(MsSqlType.bigint, (MsSqlType)MsSqlTypeParser.FromName("long").MsSqlType);
    }
}
