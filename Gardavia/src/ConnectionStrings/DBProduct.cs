namespace Gardavia.ConnectionStrings;

/// <summary>
/// 数据库产品类型
/// </summary>
public enum DBProduct
{
    MsSql,
    MySql,
    Oracle,
}
