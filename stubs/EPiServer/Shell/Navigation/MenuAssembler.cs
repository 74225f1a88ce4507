// Part of the CMS stand-in (EPiServer.*): gathers the menu from every [MenuProvider] class.
using System.Reflection;
using EPiServer.StandIn;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Shell.Navigation;

public class MenuAssembler(IServiceProvider serviceProvider)
{
    /// <summary>
    /// The items of every IMenuProvider marked [MenuProvider] in the loaded assemblies, plus any
    /// registered as IMenuProvider services, ordered by path and sort index.
    /// </summary>
    public IEnumerable<MenuItem> GetMenuItems()
    {
        var providers = serviceProvider.GetServices<IMenuProvider>().ToList();
        var registered = providers.Select(p => p.GetType()).ToHashSet();
        foreach (var type in AppAssemblies.List.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct().Where(a => !a.IsDynamic).SelectMany(SafeTypes))
        {
            if (type is { IsClass: true, IsAbstract: false } && typeof(IMenuProvider).IsAssignableFrom(type)
                && type.GetCustomAttribute<MenuProviderAttribute>() != null && !registered.Contains(type))
            {
                providers.Add((IMenuProvider)ActivatorUtilities.CreateInstance(serviceProvider, type));
            }
        }

        return providers.SelectMany(p => p.GetMenuItems() ?? []).OrderBy(i => i.Path).ThenBy(i => i.SortIndex).ToList();
    }

    private static IEnumerable<Type> SafeTypes(Assembly assembly)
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
