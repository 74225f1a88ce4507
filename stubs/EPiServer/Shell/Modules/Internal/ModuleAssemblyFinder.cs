// Part of the CMS stand-in (EPiServer.*): finds a module's assemblies by name.
using System.Reflection;

namespace EPiServer.Shell.Modules.Internal;

public static class ModuleAssemblyFinder
{
    /// <summary>The assemblies with these names, loading those not loaded yet; unknown names are skipped.</summary>
    public static IEnumerable<Assembly> Find(IEnumerable<string> assemblyNames)
    {
        foreach (var name in assemblyNames)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
            if (assembly == null)
            {
                try
                {
                    assembly = Assembly.Load(new AssemblyName(name));
                }
                catch (IOException)
                {
                }
            }

            if (assembly != null)
            {
                yield return assembly;
            }
        }
    }
}
