/*
 * Adds assembly probing to a load context by registering a Resolving handler. The handler searches
 * semicolon-separated subdirectories of the application base directory for "<name>.dll" and loads
 * the first file that exists. It returns the context so calls can be chained.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Gardavia;

public static class AssemblyLoadContextHelper
{

    public static AssemblyLoadContext SetProbeDirs(this AssemblyLoadContext me, string probeDirs)
    {

        me.Resolving += (AssemblyLoadContext alc, AssemblyName assemblyName) =>
        {
            if (string.IsNullOrEmpty(probeDirs))
            {
                // This reassigns the captured parameter, so every later resolution also uses the
                // base directory.
                probeDirs = AppContext.BaseDirectory;
            }
            // The result is null when no candidate exists, which leaves the assembly unresolved by
            // this handler.
            return
                probeDirs.Split(';')
                .Select(subDir => Path.Combine(AppContext.BaseDirectory, subDir, assemblyName.Name + ".dll"))
                .Where(pathMaybe => File.Exists(pathMaybe))
                .Select(pathMaybe => alc.LoadFromAssemblyPath(pathMaybe))
                .FirstOrDefault();

        };
        return me;
    }
}
