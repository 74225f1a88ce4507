// Part of the CMS stand-in (EPiServer.*): finds the [ScheduledJob] classes of the site and its add-ons.
using System.Reflection;
using EPiServer.StandIn;

namespace EPiServer.Scheduler;

public class ScheduledJobRegistry
{
    private readonly Lazy<IReadOnlyList<ScheduledJobDescriptor>> _jobs = new(Discover);

    public IReadOnlyList<ScheduledJobDescriptor> List() => _jobs.Value;

    /// <summary>The job with this id (GUID or type name) or type name; null when none.</summary>
    public ScheduledJobDescriptor? Get(string idOrName)
        => _jobs.Value.FirstOrDefault(j => string.Equals(j.Id, idOrName, StringComparison.OrdinalIgnoreCase)
                                           || string.Equals(j.JobType.Name, idOrName, StringComparison.OrdinalIgnoreCase));

    private static IReadOnlyList<ScheduledJobDescriptor> Discover()
    {
        return AppAssemblies.List.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct()
            .Where(a => !a.IsDynamic)
            .SelectMany(TypesOf)
            .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(ScheduledJobBase).IsAssignableFrom(t)
                        && t.GetCustomAttribute<ScheduledJobAttribute>() != null)
            .Select(t => new ScheduledJobDescriptor(t))
            .ToList();
    }

    private static IEnumerable<Type> TypesOf(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null)!;
        }
    }
}
