// Part of the CMS stand-in (EPiServer.* is not served here): the assemblies the CMS scans (the site's and the add-ons').
using System.Reflection;
using System.Reflection.PortableExecutable;

namespace EPiServer.StandIn;

/// <summary>The stand-in itself, the entry assembly and every assembly in the application's folder
/// that is built against the CMS (references the stand-in), as the CMS scans its bin folder.</summary>
public static class AppAssemblies
{
    private static readonly Lazy<IReadOnlyList<Assembly>> All = new(Find);

    public static IReadOnlyList<Assembly> List => All.Value;

    public static IEnumerable<Type> Types => List.SelectMany(a =>
    {
        try { return a.GetTypes(); }
        catch (ReflectionTypeLoadException ex) { return ex.Types.OfType<Type>(); }
    });

    private static IReadOnlyList<Assembly> Find()
    {
        var cms = typeof(AppAssemblies).Assembly;
        var cmsName = cms.GetName().Name!;
        var found = new List<Assembly> { cms };
        if (Assembly.GetEntryAssembly() is { } entry && entry != cms) found.Add(entry);
        foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll").Order(StringComparer.Ordinal))
        {
            if (!References(file, cmsName)) continue;
            try
            {
                var assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                if (!found.Contains(assembly)) found.Add(assembly);
            }
            catch (Exception)
            {
                // Not loadable here: the CMS skips it too.
            }
        }
        return found;
    }

    private static bool References(string file, string assemblyName)
    {
        try
        {
            using var stream = File.OpenRead(file);
            using var reader = new PEReader(stream);
            if (!reader.HasMetadata) return false;
            var metadata = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(reader);
            return metadata.IsAssembly && metadata.AssemblyReferences.Any(h => metadata.GetString(metadata.GetAssemblyReference(h).Name) == assemblyName);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
