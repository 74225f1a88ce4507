// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
namespace EPiServer.ServiceLocation;

/// <summary>Resolves from the host's container, inside the current request's scope when there is one.</summary>
internal sealed class ServiceProviderLocator(IServiceProvider root) : IServiceLocator
{
    private IServiceProvider Provider
        => root.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? root;

    public object? GetService(Type serviceType) => Provider.GetService(serviceType);

    public T GetInstance<T>() where T : notnull => Provider.GetRequiredService<T>();

    public IEnumerable<T> GetAllInstances<T>() => Provider.GetServices<T>();

    public bool TryGetExistingInstance<T>(out T instance)
    {
        instance = Provider.GetService<T>()!;
        return instance is not null;
    }
}
