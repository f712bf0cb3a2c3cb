using Gardavia.ConnectionStrings;
using Gardavia.DB.MsSql;
using Gardavia.Extension;

namespace Tests;

public class DataTests
{
    [Fact]
    public void D5_ConnectionStringsOfEveryProductAcceptedByTheirDrivers()
    {
        var ms = Common.GetConnectionString(DBProduct.MsSql, "db1", 1433, "sa", "p", "", "Connect Timeout=5;", "app");
        var sql = new System.Data.SqlClient.SqlConnectionStringBuilder(new System.Data.SqlClient.SqlConnection(ms).ConnectionString);
        Assert.Equal(("db1,1433", "master", "sa", "app", 5), (sql.DataSource, sql.InitialCatalog, sql.UserID, sql.ApplicationName, sql.ConnectTimeout));

        var my = new MySql.Data.MySqlClient.MySqlConnection(Common.GetConnectionString(DBProduct.MySql, "db2", 3307, "root", "p"));
        Assert.Equal(("db2", "mysql"), (my.DataSource, my.Database));

        var ora = (Oracle.ManagedDataAccess.Client.OracleConnection)Ext_Oracle.CreateOracleConnection("db3", 1522, "scott", "tiger");
        Assert.Equal("db3:1522/orcl", ora.DataSource);

        Assert.Equal("db1,1433", Ext_MsSql.CreateMsSqlConnection("db1").DataSource);
    }

    [Fact]
    public void D8_MsSqlColumnDdl()
    {
        string Ddl(MsSqlType t, int len, int scale = 0) =>
            new MsSqlColumn { ColumnName = "c", MsSqlType = t, Length = len, Scale = scale }.GetColumnDefineString();
        Assert.Equal("[c] decimal(10,2)", Ddl(MsSqlType.@decimal, 10, 2));
        Assert.Equal("[c] float(53)", Ddl(MsSqlType.@float, 60));
        Assert.Equal("[c] datetime2(7)", Ddl(MsSqlType.datetime2, 0));
        Assert.Equal("[c] varchar(50)", Ddl(MsSqlType.varchar, 50));
        Assert.Equal("[c] nvarchar(max)", Ddl(MsSqlType.nvarchar, 5000));
        Assert.Equal("[c] int", Ddl(MsSqlType.@int, 0));
        Assert.Equal(MsSqlType.datetime2, (MsSqlType)MsSqlTypeParser.FromName("DateTime2").MsSqlType);
        Assert.Equal(MsSqlType.bigint, (MsSqlType)MsSqlTypeParser.FromName("long").MsSqlType);
    }
}
