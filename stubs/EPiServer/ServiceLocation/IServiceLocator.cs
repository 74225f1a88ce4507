// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.ServiceLocation;

public interface IServiceLocator : IServiceProvider
{
    T GetInstance<T>();
    IEnumerable<T> GetAllInstances<T>();
    bool TryGetExistingInstance<T>(out T instance);
}
