// Part of the CMS stand-in (EPiServer.* is not served here): the assemblies the CMS scans (the site's and the add-ons').
using System.Reflection;

namespace EPiServer.StandIn;

/// <summary>The entry assembly and every assembly it references, directly or not, that is built
/// against the CMS (references the stand-in), plus the stand-in itself.</summary>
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
        var found = new List<Assembly> { cms };
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { cms.GetName().Name! };
        var queue = new Queue<Assembly>();
        if (Assembly.GetEntryAssembly() is { } entry && seen.Add(entry.GetName().Name!)) { found.Add(entry); queue.Enqueue(entry); }
        while (queue.Count > 0)
        {
            foreach (var name in queue.Dequeue().GetReferencedAssemblies())
            {
                if (!seen.Add(name.Name!) || name.Name!.StartsWith("System", StringComparison.Ordinal) || name.Name.StartsWith("Microsoft", StringComparison.Ordinal)) continue;
                Assembly assembly;
                try { assembly = Assembly.Load(name); }
                catch (Exception) { continue; }
                if (!assembly.GetReferencedAssemblies().Any(r => r.Name == cms.GetName().Name)) continue;
                found.Add(assembly);
                queue.Enqueue(assembly);
            }
        }
        return found;
    }
}
