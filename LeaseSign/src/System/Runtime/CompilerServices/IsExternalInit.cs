/*
 * Marker type that lets C# init-only setters build on older frameworks.
 */
namespace System.Runtime.CompilerServices
{
    public class IsExternalInit
    {

    }
}
