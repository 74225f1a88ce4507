// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Framework;
namespace EPiServer.ServiceLocation;

public interface IConfigurableModule : IInitializableModule
{
    void ConfigureContainer(ServiceConfigurationContext context);
}
