// Plain stand-in for Mono.Android (the Android host's runtime), so that the generated resource
// class of GARDAVIA.Droid compiles off Android. It does nothing.
namespace Android.Runtime;

public static class ResourceIdManager
{
    public static void UpdateIdValues()
    {
    }
}
