/*
 * Reflection helpers that turn types and methods into readable names, mainly to report where code
 * runs. Names the C# compiler invents for lambdas, closures, iterators and async state machines
 * start with '<'; GetFriendlyName, IsAnonymous and IsCompilerGenerated recognise them.
 * GetClassDeclare and GetMethodNameDeclare use these checks to climb from a generated type to the
 * enclosing user type and method, and GetMethodName combines the results into namespace, class
 * name and method name. The remaining helpers read delegate signatures and collect fields or
 * properties across a type's base chain.
 */
using System.Dynamic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Gardavia.Extension;
public static class Ext_Reflection
{
    #region system.type
    public static bool IsNullable(this Type type) => Nullable.GetUnderlyingType(type) != null;
    #endregion

    #region system.reflection.memberinfo
    public static bool IsAnonymous(this MemberInfo me)
    {
        return me.Name.StartsWith('<');
    }
    public static string GetFriendlyName(this MemberInfo me)
    {
        if (!me.Name.StartsWith('<')) return me.Name;
        else
        {
            // Takes the text between the leading '<' and the first '>': "<Main>b__0_0" gives
            // "Main", and "<>c" gives an empty string.
            int idx = me.Name.IndexOf('>', StringComparison.Ordinal);
            //"<"之后的
            return me.Name[1..idx];
        }
    }
    #endregion

    #region system.type
    public static bool IsCompilerGenerated(this Type me)
    {
        // Matches CompilerGeneratedAttribute or a subclass of it on the type itself, not on its
        // declaring types.
        return me.CustomAttributes.Any(x => typeof(CompilerGeneratedAttribute).IsAssignableFrom(x.AttributeType));
    }
    /// <summary>
    /// 类型声明的类型
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static Type GetClassDeclare(this Type me)
    {
        Type type = me;
        if (type.IsGenericType)
        {
            // The loop runs once, because GetGenericTypeDefinition returns a definition; for
            // example, List<int> becomes List<>.
            while (!type.IsGenericTypeDefinition)
            {
                type = type.GetGenericTypeDefinition();
            }

            //不论是哪个级别的泛型类, 都可以直接取出来最后类型定义, 所以可以定位到所在的类型和泛型
            return type;
        }
        else
        {
            // Climbs out of generated nested types, such as a closure class "<>c__DisplayClass0_0"
            // or a state machine "<Run>d__3". It stops at a type with a normal name or at a
            // top-level type.
            while (type.DeclaringType != null
                && (IsAnonymous(type) || IsCompilerGenerated(type)))
            {
                type = type.DeclaringType;
            }
            return type;
        }
    }
    /// <summary>
    /// 类型声明的命名空间
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string? GetNameSpace(this Type me)
    {
        return me.GetClassDeclare().Namespace;
    }

    /// <summary>
    /// 类型本身名称, 如果是泛型, 则加泛型名部分
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    static string GetClassNameSelf(this Type me)
    {
        // Type.Name is kept as it is, so Dictionary<string,int> becomes "Dictionary`2<String,
        // Int32>". Open parameters stay as their names (T), and closed arguments are formatted
        // recursively through GetClassName.
        string name = me.Name;
        if (me.IsGenericType)
        {
            var lstGenericName = new List<string>();
            var lstGeneric = me.GetGenericArguments();
            for (var i = 1; i <= lstGeneric.Length; i++)
            {
                var type = lstGeneric[i - 1];
                //如果是CLass<T1,T2>.Method<T,M>()的情况,
                //结果会是CLass<>.Method<T,M>()的情况。
                if (type.IsGenericParameter)
                {
                    lstGenericName.Add(type.Name);
                }
                else
                {
                    lstGenericName.Add(type.GetClassName());
                }
            }
            name = $"{name}<{string.Join(", ", lstGenericName)}>";
        }
        return name;
    }

    /// <summary>
    /// 类型名, 如果是匿名类型, 或者编译器创建类型返回声明类型名, 如果是泛型, 则加泛型名部分
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static string GetClassName(this Type me)
    {
        var lst = new List<string>();
        Type? tp = me;
        do
        {
            // Inserting at the front while walking outwards puts the outermost type first, so a
            // nested Outer+Inner gives "Outer.Inner".
            lst.Insert(0, tp.GetClassNameSelf());
            tp = tp.IsNested ? tp.DeclaringType : null;
        } while (tp != null);
        return string.Join(".", lst);
    }
    #endregion

    #region system.reflection.methodbase
    public static bool IsAsync(this MethodBase me)
    {
        // The C# compiler marks async methods with AsyncStateMachineAttribute; passing false means
        // inherited attributes are not checked.
        return me.IsDefined(typeof(AsyncStateMachineAttribute), false);
    }
    public static bool IsCompilerGenerated(this MethodBase me)
    {
        if (me.CustomAttributes.Any(x => typeof(CompilerGeneratedAttribute).IsAssignableFrom(x.AttributeType)))
        {
            return true;
        }
        // Also true for a method inside a generated type, such as a lambda body placed in a
        // closure class.
        return me.DeclaringType != null && me.DeclaringType.IsCompilerGenerated();
    }

    /// <summary>
    /// 方法声明的位置
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    static (Type?, string) GetMethodNameDeclare(this MethodBase me)
    {
        if (me == null) return (null, string.Empty);
        var declaringType = me.DeclaringType;
        var name = me.GetFriendlyName();
        //获取类型声明的类型
        var tpDeclare = declaringType;
        var tpClassDeclare = tpDeclare?.GetClassDeclare();

        // Only methods of nested types are remapped. Example: the MoveNext of async method
        // RunAsync in top-level class Foo lives in the nested type "<RunAsync>d__3". That type is
        // anonymous, so tmpName becomes "RunAsync", the loop stops because Foo has no declaring
        // type, and the result is (Foo, "RunAsync").
        if (tpDeclare?.DeclaringType != null)
        {
            if (!me.IsAnonymous()
                && !tpDeclare.IsAnonymous()
                && !me.IsCompilerGenerated()
                && !string.IsNullOrEmpty(name))
            {
                //获取非匿名类型的类型和方法名
            }
            else
            {
                //获取非匿名内部的类型和方法名
                var tmp = tpDeclare;
                var tmpDeclaring = tmp.DeclaringType;
                var tmpName = tpDeclare.GetFriendlyName();
                // Keeps climbing while the outer type is itself generated or the current name is
                // empty; a lambda holder class "<>c" gives an empty name.
                while (tmpDeclaring!.DeclaringType != null
                     && (tmpDeclaring.IsAnonymous()
                     || tmpDeclaring.IsCompilerGenerated()
                     || string.IsNullOrEmpty(tmpName)))
                {
                    tmp = tmpDeclaring;
                    tmpDeclaring = tmpDeclaring.DeclaringType;
                    tmpName = tmp.GetFriendlyName();
                }
                // When tmpName is still empty, name keeps the method's own friendly name, for
                // example "Run" from "<Run>b__0".
                if (!string.IsNullOrEmpty(tmpName))
                {
                    name = tmpName;
                }
            }
        }
        return (tpClassDeclare, name);
    }

    /// <summary>
    /// 获取方法名, 匿名类型/匿名方法/委托方法会定位到非匿名处
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static (string?, string?, string) GetMethodName(this MethodBase me)
    {
        // Returns (namespace, class name, method name). Namespace and class come from the
        // declaring type after generated types are skipped, so a lambda inside Foo reports Foo.
        if (me == null) return (null, null, string.Empty);
        (var tpClassDeclare, var name) = me.GetMethodNameDeclare();
        string? ns = null;
        if (tpClassDeclare != null)
        {
            ns = tpClassDeclare.Namespace;
        }
        // This value is kept only when the method has no declaring type.
        string? clsName = me.ReflectedType?.Name;
        if (tpClassDeclare == null) tpClassDeclare = me.DeclaringType;
        if (tpClassDeclare != null)
        {
            clsName = tpClassDeclare.GetClassName();
        }
        return (ns, clsName, name);
    }
    #endregion
    #region common 反射上常用方法

    /// <summary>
    /// 获取委托的返回值类型
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static Type GetDelegateReturnType(this Type me)
    {
        // Delegate types declared in C# derive directly from MulticastDelegate, and their Invoke
        // method carries the signature.
        if (me.BaseType != typeof(MulticastDelegate))
            throw new ArgumentException("Not a delegate.", "me");

        MethodInfo invokeMethod = me.GetMethod("Invoke")
            ?? throw new ArgumentException("Not a delegate.", "me");

        return invokeMethod.ReturnType;
    }
    /// <summary>
    /// 获得委托传入参数类型
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public static List<Type> GetDelegateParameterTypes(this Type me)
    {
        if (me.BaseType != typeof(MulticastDelegate))
            throw new ArgumentException("Not a delegate.", "me");

        MethodInfo invokeMethod = me.GetMethod("Invoke")
            ?? throw new ArgumentException("Not a delegate.", "me");
        ParameterInfo[] parameters = invokeMethod.GetParameters();
        var lst = new List<Type>();
        foreach (var item in parameters)
        {
            lst.Add(item.ParameterType);
        }
        return lst;
    }
    /// <summary>
    /// 格式化字符串为CSV格式
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string FomatNameForCSV(string name)
    {
        // Replaces each ASCII comma with a full-width comma, so the value no longer splits a CSV
        // column.
        return name.Replace(",", "，");
    }
    public static Dictionary<string, FieldInfo> GetAllFields(this Type me, BindingFlags flags, IEnumerable<string>? names = null)
    {
        Dictionary<string, FieldInfo> dict = [];
        Type? tp = me;

        while (tp != null)
        {
            FieldInfo[] arrFI = tp.GetFields(flags);
            foreach (var fi in arrFI)
            {
                // Walks from the type up through its bases, and the first field seen under a
                // friendly name wins. A derived field therefore hides a base field of the same
                // name, and a backing field "<Name>k__BackingField" is keyed "Name".
                if (dict.ContainsKey(fi.GetFriendlyName())) continue;
                // names filters by friendly name; when it is null, every field is kept.
                if (names == null || names.Contains(fi.GetFriendlyName()))
                {
                    dict.Add(fi.GetFriendlyName(), fi);
                }
            }
            tp = tp.BaseType;
        }
        return dict;
    }
    public static Dictionary<string, PropertyInfo> GetAllProperties(this Type me, BindingFlags flags, IEnumerable<string>? names = null)
    {
        Dictionary<string, PropertyInfo> dict = [];
        Type? tp = me;

        while (tp != null)
        {
            PropertyInfo[] arrPI = tp.GetProperties(flags);
            foreach (var pi in arrPI)
            {
                // Same base-chain walk as GetAllFields: the derived type's property is seen first,
                // and a base property of the same name is skipped.
                if (dict.ContainsKey(pi.Name)) continue;
                if (names == null || names.Contains(pi.Name))
                {
                    dict.Add(pi.GetFriendlyName(), pi);
                }
            }
            tp = tp.BaseType;
        }
        return dict;
    }
    #endregion
}
