/*
 * Enumerates SQL Server column types, each member named as its T-SQL type. @char, @int, @decimal
 * and @float carry the verbatim prefix because the bare words are C# keywords; the @ is not part
 * of the member name, so ToString gives char, int, decimal and float.
 */
namespace Gardavia.DB.MsSql
{
    /// <summary>
    /// SQL Server 列类型(名称即T-SQL类型名)
    /// </summary>
    public enum MsSqlType
    {
        @char,
        varchar,
        nchar,
        nvarchar,
        sysname,
        bit,
        tinyint,
        smallint,
        @int,
        bigint,
        time,
        date,
        smalldatetime,
        datetime,
        datetime2,
        datetimeoffset,
        @decimal,
        numeric,
        smallmoney,
        money,
        @float,
        real,
        binary,
        varbinary,
        timestamp,
        uniqueidentifier,
        xml,
        hierarchyid,
        geography,
        geometry,
        sql_variant,
    }
}
