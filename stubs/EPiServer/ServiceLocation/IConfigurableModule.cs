// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Framework;

namespace EPiServer.ServiceLocation;

/// <summary>An initialization module that also adds services to the container before it is built.</summary>
public interface IConfigurableModule : IInitializableModule
{
    void ConfigureContainer(ServiceConfigurationContext context);
}
