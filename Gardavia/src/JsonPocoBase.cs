/*
 * Empty abstract base with a protected constructor, so it can only be used through derived
 * classes.
 */
namespace Gardavia;

public abstract class JsonPocoBase
{
    protected JsonPocoBase()
    {
    }
}
