// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using Microsoft.Extensions.DependencyInjection;
namespace EPiServer.ServiceLocation;

/// <summary>Gives code without constructor injection the host's services.</summary>
public static class ServiceLocator
{
    private static IServiceLocator _current = new ServiceProviderLocator(new ServiceCollection().BuildServiceProvider());

    public static IServiceLocator Current => _current;

    public static void SetServiceProvider(IServiceProvider provider) => _current = new ServiceProviderLocator(provider);
}
