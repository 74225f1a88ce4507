// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.ServiceLocation;

namespace EPiServer.Framework.Initialization;

/// <summary>The older way modules reach services: <c>context.Locate.Advanced.GetInstance&lt;T&gt;()</c>.</summary>
public class ServiceLocatorContext(IServiceProvider services)
{
    public IServiceLocator Advanced { get; } = new ServiceProviderLocator(services);
}
