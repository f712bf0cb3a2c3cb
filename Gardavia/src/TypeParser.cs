using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

using Microsoft.CSharp;

namespace Gardavia;

public static class TypeParser
{
    private static readonly Dictionary<string, Type> m_KeywordMappings = [];

    private static readonly Regex TypeNameRegex = new(@"^[\w\.\s,:<>\[\]\?]+$");

    public static bool IsKeyword(string keyword)
    {
        return KeywordMappings.ContainsKey(keyword);
    }

    /// <summary>
    /// 关键词映射
    /// </summary>
    public static Dictionary<string, Type> KeywordMappings
    {
        // Filled once on first read, then reused. Keeps only System types of the core library
        // whose C# output has no dot, such as System.Int32 printed as "int".
        // The first fill runs under a lock, so concurrent first reads wait for one fill.
        get
        {
            lock (m_KeywordMappings)
            {
                if (m_KeywordMappings.Count != 0)
                {
                    return m_KeywordMappings;
                }

                var coreAssembly = Assembly.GetAssembly(typeof(string));
                using CSharpCodeProvider provider = new();
                foreach (var typeDef in coreAssembly.DefinedTypes)
                {
                    if (!string.Equals(typeDef.Namespace, "System"))
                        continue;

                    System.CodeDom.CodeTypeReference typeRef = new(typeDef);
                    var typeOutput = provider.GetTypeOutput(typeRef);
                    // Types without a keyword alias print with their namespace, so the dot drops them.
                    if (typeOutput.Contains('.'))
                    {
                        continue;
                    }
                    Trace.WriteLine(typeOutput + " : " + typeDef.FullName);

                    m_KeywordMappings.Add(typeOutput, typeDef.AsType());
                }

                return m_KeywordMappings;
            }
        }
    }
    /// <summary>
    /// Tries the exact name in asm first (the core library when null), then the C# keywords, then
    /// compiles typeof(name) so the C# compiler resolves generic syntax where the runtime can
    /// compile. Any failure yields null.
    /// </summary>
    public static Type? TryGetType(string TypeName, Assembly? asm = null)
    {
        Type? type = null;

        if (asm == null) asm = typeof(string).Assembly;

        try
        {
            type = asm.GetType(TypeName, false);
        }
        catch { }

        if (type != null) return type;
        if (TypeName != null && KeywordMappings.TryGetValue(TypeName, out type)) return type;

        try
        {
            // Only word characters, dots, spaces, commas, colons, brackets and question marks
            // reach the generated source.
            if (!TypeNameRegex.IsMatch(TypeName ?? string.Empty)) return null;

            CSharpCodeProvider provider = new();
            CompilerParameters compilerparams = new()
            {
                GenerateExecutable = false,
                GenerateInMemory = true
            };
            string source = $@"
using System;
using System.Collections.Generic;

public class TypeFullNameGetter
{{
	public override string ToString()
	{{
		return typeof({TypeName}).FullName;
	}}
}}";
            CompilerResults cr = provider.CompileAssemblyFromSource(compilerparams, source);
            if (cr.Errors.Count > 0) return null;

            object? instance = cr.CompiledAssembly.CreateInstance("TypeFullNameGetter");
            string? typeName = instance?.ToString();
            return Type.GetType(typeName);
        }
        catch
        {
            return null;
        }
    }
}
