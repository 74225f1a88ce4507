// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

/// <summary>The service locator over the app's container: services of the current scope (a job's,
/// see <see cref="ServiceLocator.UseScope"/>, or the request's), the root container otherwise.</summary>
public class ServiceProviderLocator(IServiceProvider root) : IServiceLocator
{
    private IServiceProvider Provider
        => ServiceLocator.Scope ?? (root.GetService(typeof(IHttpContextAccessor)) as IHttpContextAccessor)?.HttpContext?.RequestServices ?? root;

    public object? GetService(Type serviceType) => Provider.GetService(serviceType);

    public T GetInstance<T>() => Provider.GetRequiredService<T>();

    public IEnumerable<T> GetAllInstances<T>() => Provider.GetServices<T>();

    public bool TryGetExistingInstance<T>(out T instance)
    {
        var service = Provider.GetService(typeof(T));
        instance = service is T t ? t : default!;
        return service is T;
    }
}
