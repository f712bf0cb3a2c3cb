/*
 * Resolves types by full name and caches both types and loaded assemblies in concurrent
 * dictionaries. GetType checks its cache first, then Type.GetType, then either the assembly at the
 * given path (loaded and cached through GetAssembly) or every assembly cached so far, and stores
 * any hit through AddType.
 */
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
		if (CachedAssemblies.TryGetValue(dllPath, out var assembly))
			return assembly;
		assembly = Assembly.LoadFrom(dllPath);
		// If another thread cached this path first, its entry is kept, but this call still returns
		// the assembly it loaded itself.
		CachedAssemblies.AddOrUpdate(dllPath, assembly, (_, v) => v);
		return assembly;
	}

	public Type? GetType( string fullClassName, string? dllPath = null )
	{
		if (CachedTypes.TryGetValue(fullClassName, out var type))
			return type;
		type = Type.GetType(fullClassName); //格式： System.Exception,mscorlib
		if (type == null)
		{
			if (! string.IsNullOrWhiteSpace(dllPath))
			{
				var ass = GetAssembly(dllPath);
				type = ass.GetType(fullClassName);
			}
			else
			{
				foreach (var ass in CachedAssemblies.Values)
				{
					type = ass.GetType(fullClassName);
					if (type != null)
					{
						break;
					}
				}
			}
		}
		if (type != null)
		{
			AddType(fullClassName, type);
		}
		return type;
	}

	public Type? AddType( string fullClassName, Type type, bool replace = false )
	{
		// Without replace, an existing entry wins and is returned, so the result can differ from
		// the type passed in.
		return CachedTypes.AddOrUpdate(fullClassName, type, (_, v) => replace ? type : v);
	}
}
