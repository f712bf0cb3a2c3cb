/*
 * Holds an optional object together with a member name and gives the pair value equality, so two
 * instances with equal objects and the same name compare and hash alike.
 */
namespace Gardavia;

/// <summary>
/// 类的成员
/// </summary>
public class CSMember : IEquatable<CSMember>
{
    public CSMember(object? Obj = null, string MemberName = "")
    {
        this.Obj = Obj;
        this.MemberName = MemberName;
    }

    public object? Obj { get; }

    public string MemberName { get; set; }

    public bool Equals(CSMember? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Equals(other.Obj, Obj)
               && Equals(other.MemberName, MemberName);
    }

    public override int GetHashCode()
    {
        var hashCode1 = Obj is null ? 0 : Obj.GetHashCode();
        var hashCode2 = MemberName.GetHashCode();
        // XOR of the two hashes; a null Obj adds 0, so the hash is then just the name's hash.
        return hashCode1 ^ hashCode2;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Both must be of the same type, so a subclass and a CSMember compare alike either way.
        if (obj.GetType() != GetType()) return false;
        return Equals((CSMember)obj);
    }

    public static bool operator ==(CSMember left, CSMember right)
    {
        // This is the static object.Equals, which checks for the same reference and for nulls
        // before it calls the virtual Equals, so null == null is true and it does not throw on
        // null.
        return Equals(left, right);
    }

    public static bool operator !=(CSMember left, CSMember right)
    {
        return !Equals(left, right);
    }
}
