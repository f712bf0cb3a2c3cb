/*
 * Sets a public field or property by name through reflection.
 */
namespace Gardavia;

public static class Delegates
{
    public delegate void SetProperty(object obj, string PropertyName, object? Value);
    public static void SetProperty_M(object obj, string PropertyName, object? Value)
    {
        var type = obj.GetType();
        //调用字段
        var field_info = type.GetField(PropertyName);
        // Fields win over properties. A readonly field falls through to a property with the same
        // name. If nothing writable is found, the call does nothing and gives no error.
        if (field_info != null && !field_info.IsInitOnly)
        {
            field_info.SetValue(obj, Value);
        }
        //调用属性
        else
        {
            var property_info = type.GetProperty(PropertyName);
            if (property_info != null && property_info.CanWrite)
            {
                property_info.SetValue(obj, Value, null);
            }
        }
    }
}
