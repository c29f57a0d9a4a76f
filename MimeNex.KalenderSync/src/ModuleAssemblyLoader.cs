/*
 * Loads assemblies that normal probing cannot find from a module folder beside the entry
 * executable. Initialize hooks the AppDomain resolve event, ResolveAssembly checks a cache by
 * simple name, and GetAssemblyPath builds the file path on a miss.
 */
namespace MimeNex.KalenderSync
{

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;






public static class ModuleAssemblyLoader
{

#region Static methods

  public static void Initialize()
  {
    AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => {
        return ResolveAssembly(e.Name);
    };
  }

  private static Assembly ResolveAssembly(string fullName)
  {
    string assemblyName = new AssemblyName(fullName).Name;
    Assembly assembly;
    // Misses are cached too, as null, so a name with no file is looked up on disk only once per
    // process.
    if (!cachedAssemblies.TryGetValue(assemblyName, out assembly)) {
        string assemblyPath = GetAssemblyPath(assemblyName);
        assembly = File.Exists(assemblyPath) ? Assembly.LoadFrom(assemblyPath) : null;
        cachedAssemblies.Add(assemblyName, assembly);
    }
    return assembly;
  }

  private static string GetAssemblyPath(string simpleName)
  {
    string assemblyPath = Assembly.GetEntryAssembly().Location;
    string directory = Path.GetDirectoryName(assemblyPath);
    string moduleName = Path.GetFileNameWithoutExtension(assemblyPath);
    return Path.Combine(Path.Combine(Path.Combine(directory, "ModulDateien"), moduleName), simpleName + ".dll");
  }

#endregion

#region Auxiliary data

private static Dictionary<string, Assembly> cachedAssemblies = new Dictionary<string, Assembly>();

#endregion

} // class ModuleAssemblyLoader

} // namespace
