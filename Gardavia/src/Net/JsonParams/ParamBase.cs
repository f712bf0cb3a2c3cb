/*
 * Base command parameter; Cmd stays empty unless a subclass overrides it.
 */
namespace Gardavia.Net.JsonParams;

public class ParamBase
{
    public virtual string Cmd { get; set; } = string.Empty;
}
