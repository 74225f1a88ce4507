// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation;

public class ServiceConfigurationContext(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}
