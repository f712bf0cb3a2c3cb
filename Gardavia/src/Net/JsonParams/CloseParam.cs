/*
 * Command parameter whose Cmd starts as "Close" instead of the base's empty string.
 */
namespace Gardavia.Net.JsonParams;

public class CloseParam : ParamBase
{
    public override string Cmd { get; set; } = "Close";
}
