// Part of the CMS stand-in (EPiServer.*): a module known to the edit UI.
using System.Reflection;

namespace EPiServer.Shell.Modules;

public class ShellModule
{
    public ShellModule(string name, string resourceBasePath, IEnumerable<Assembly> assemblies)
    {
        Name = name;
        ResourceBasePath = resourceBasePath;
        Assemblies = assemblies.ToList();
    }

    public string Name { get; }

    /// <summary>The module's URL root, ending in "/".</summary>
    public string ResourceBasePath { get; }

    public IReadOnlyList<Assembly> Assemblies { get; }
}
