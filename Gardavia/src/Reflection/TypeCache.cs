using System;
using System.Reflection;
using System.Collections.Concurrent;

namespace Gardavia.Reflection;

public sealed class TypeCache: ISingleton<TypeCache>
{
	public static TypeCache Instance => GlobalObject.GetOrAddSingleton<TypeCache>(null);

	public TypeCache Init()
	{
		return this;
	}

	ConcurrentDictionary<string, Type> CachedTypes { get; } = new();

	ConcurrentDictionary<string, Assembly> CachedAssemblies { get; } = new();

	public Assembly GetAssembly( string dllPath )
	{
		if (CachedAssemblies.TryGetValue(dllPath, out var v))
			return v;
		v = Assembly.LoadFrom(dllPath);
		CachedAssemblies.AddOrUpdate(dllPath, v, (_, v) => v);
		return v;
	}

	public Type? GetType( string fullClassName, string? dllPath = null )
	{
		if (CachedTypes.TryGetValue(fullClassName, out var v))
			return v;
		v = Type.GetType(fullClassName); //格式： System.Exception,mscorlib
		if (v == null)
		{
			if (! string.IsNullOrWhiteSpace(dllPath))
			{
				var ass = GetAssembly(dllPath);
				v = ass.GetType(fullClassName);
			}
			else
			{
				foreach (var ass in CachedAssemblies.Values)
				{
					v = ass.GetType(fullClassName);
					if (v != null)
					{
						break;
					}
				}
			}
		}
		if (v != null)
		{
			AddType(fullClassName, v);
		}
		return v;
	}

	public Type? AddType( string fullClassName, Type type, bool replace = false )
	{
		return CachedTypes.AddOrUpdate(fullClassName, type, (_, v) => replace ? type : v);
	}
}
