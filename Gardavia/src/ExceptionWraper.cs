/*
 * Wraps an exception to reach its innermost cause and to list the messages of every level of
 * nesting. The innermost exception is found once and cached, and its Data dictionary stores the
 * Level value.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace Gardavia;

public class ExceptionWraper
{
    public ExceptionWraper(Exception ex)
        => Ex = ex;


    /// <summary>
    /// 获取异常的本质
    /// </summary>
    public static Exception GetOriginalException(Exception ex)
    {
        // Follows InnerException until it reaches the deepest exception; an exception without an
        // inner one is returned as it is.
        while (ex.InnerException != null)
        {
            ex = ex.InnerException;
        }
        return ex;
    }

    /// <summary>
    /// 获取异常嵌套消息
    /// </summary>
    public static List<string> GetMessageList(Exception ex, bool ContainsStack = false)
    {
        var list = new List<string>();
        // Outermost first, with one entry per level; a null ex returns an empty list.
        while (ex != null)
        {
            var sb = new StringBuilder();
            sb.Append(ex.Message);
            if (ContainsStack)
            {
                sb.Append(Environment.NewLine);
                sb.Append(ex.StackTrace);
            }
            list.Add(sb.ToString());
            ex = ex.InnerException!;
        }
        return list;
    }

    private Exception? _OriginalException;

    public Exception Ex { get; }

    #region 仅存于Ex.Data里的属性

    /// <summary>
    /// A missing key reads as null. The direct cast to int then throws, TryChangeType turns null
    /// into default(int), and the result is 0.
    /// </summary>
    public int Level { get => Cast.ChangeTypeT<int>(OriginalException.Data["Level"]!); set => OriginalException.Data["Level"] = value; }

    #endregion

    /// <summary>
    /// 异常的本质
    /// </summary>
    public Exception OriginalException
    {
        get
        {
            // Cached after the first access; this is valid because Ex is fixed at construction.
            _OriginalException ??= GetOriginalException(Ex);
            return _OriginalException;
        }
    }

    #region 功能

    /// <summary>
    /// 获取异常嵌套消息
    /// </summary>
    public List<string> GetMessageList(bool ContainsStack = false)
        => GetMessageList(Ex, ContainsStack);

    #endregion
}
