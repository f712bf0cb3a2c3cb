using System.Net.Sockets;

namespace Gardavia.Net;

/// <summary>
/// 端口端点
/// </summary>
public class PortEndPoint : IEquatable<PortEndPoint>
{
    /// <summary>
    /// ip端点
    /// </summary>
    public System.Net.IPEndPoint EndPoint { get; set; } = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
    /// <summary>
    /// 表示是不是要监听端口
    /// </summary>
    public bool IsListen { get; set; } = false;

    /// <summary>
    /// 指示当前对象是否等于同一类型的另一个对象。
    /// </summary>
    /// <param name="other">与此对象进行比较的对象</param>
    /// <returns></returns>
    public bool Equals(PortEndPoint other)
    {
        // A null is never equal to an instance.
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        //ip地址相等
        bool addressEqual = (EndPoint.Address.Equals(System.Net.IPAddress.Any) || other.EndPoint.Address.Equals(System.Net.IPAddress.Any)) ? true : EndPoint.Address.Equals(other.EndPoint.Address);

        //端口相等
        bool portEqual = (EndPoint.Port == 0 || other.EndPoint.Port == 0) ? true : EndPoint.Port == other.EndPoint.Port;

        // Because of the wildcards this equality is not transitive, and IsListen is ignored.
        return addressEqual && portEqual;
    }
    /// <summary>
    /// 获取哈希函数。
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // A wildcard address or port 0 equals any address or port, so neither can feed the hash:
        // every endpoint hashes alike and Equals decides in hash-based collections.
        return 0;
    }
    /// <summary>
    /// 指示指定的 System.Object 是否等于当前 System.Object。
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)//仅将对象特别处理
    {
        if (obj is null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        // Both must be of the same type, so a derived and a base instance compare alike either way.
        if (obj.GetType() != GetType())
            return false;
        return Equals((PortEndPoint)obj);
    }

    /// <summary>
    /// 相等运算符
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    public static bool operator ==(PortEndPoint left, PortEndPoint right)
    {
        // Goes through object.Equals, so two nulls compare equal and one null compares unequal.
        return Equals(left, right);
    }
    /// <summary>
    /// 不等运算符
    /// </summary>
    /// <param name="left"></param>
    /// <param name="right"></param>
    /// <returns></returns>
    public static bool operator !=(PortEndPoint left, PortEndPoint right)
    {
        return !Equals(left, right);
    }
}
