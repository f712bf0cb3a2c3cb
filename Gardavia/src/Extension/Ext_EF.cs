using System.Data.Common;
using System.Data.Entity;

namespace Gardavia.Extension;

/// <summary> 实体框架扩展 </summary>
public static class Ext_EF
{
    /// <summary> 执行一组 sqlcmd </summary>
    public static int ExecuteSqlCommand(this Database db, IList<Tuple<string, DbParameter[]>> sqlCmds) =>
        sqlCmds.Sum(item => db.ExecuteSqlCommand(item.Item1, item.Item2.OfType<object>().ToArray())
        );
}
