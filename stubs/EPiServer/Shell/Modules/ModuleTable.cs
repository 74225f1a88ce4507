// Part of the CMS stand-in (EPiServer.*): the modules of the edit UI, built from ProtectedModuleOptions.
#nullable disable
using System.Reflection;
using EPiServer.Shell.Modules.Internal;
using Microsoft.Extensions.Options;

namespace EPiServer.Shell.Modules;

public class ModuleTable
{
    private readonly Lazy<IReadOnlyList<ShellModule>> _modules;

    public ModuleTable(IOptions<ProtectedModuleOptions> options)
    {
        _modules = new Lazy<IReadOnlyList<ShellModule>>(() => Build(options.Value));
    }

    public IEnumerable<ShellModule> GetModules() => _modules.Value;

    public bool TryGetModule(Assembly assembly, out ShellModule module)
    {
        module = _modules.Value.FirstOrDefault(m => m.Assemblies.Contains(assembly));
        return module != null;
    }

    /// <summary>The URL of a path within the module.</summary>
    public static string ResolvePath(ShellModule module, string moduleRelativePath)
        => module.ResourceBasePath + (moduleRelativePath ?? string.Empty).TrimStart('/');

    private static IReadOnlyList<ShellModule> Build(ProtectedModuleOptions options)
    {
        var rootPath = (options.RootPath ?? "~/").TrimStart('~');
        if (!rootPath.EndsWith('/'))
        {
            rootPath += "/";
        }

        var modules = new List<ShellModule>();
        foreach (var details in options.Items.Where(d => !string.IsNullOrEmpty(d.Name)))
        {
            var path = (string.IsNullOrEmpty(details.ResourcePath) ? "{rootpath}{modulename}" : details.ResourcePath)
                .Replace("{rootpath}", rootPath, StringComparison.OrdinalIgnoreCase)
                .Replace("{modulename}", details.Name, StringComparison.OrdinalIgnoreCase)
                .TrimStart('~');
            if (!path.EndsWith('/'))
            {
                path += "/";
            }

            var assemblyNames = details.Assemblies.Count > 0 ? details.Assemblies : [details.Name];
            modules.Add(new ShellModule(details.Name, path, ModuleAssemblyFinder.Find(assemblyNames)));
        }

        return modules;
    }
}
