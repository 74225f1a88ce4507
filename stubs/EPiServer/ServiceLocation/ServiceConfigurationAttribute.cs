// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.ServiceLocation;

/// <summary>Marks a class as a service of the container (the stand-in does not scan for it: the add-on registers its services itself).</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ServiceConfigurationAttribute : Attribute
{
    public ServiceConfigurationAttribute() { }

    public ServiceConfigurationAttribute(Type serviceType) => ServiceType = serviceType;

    public Type? ServiceType { get; set; }

    public ServiceInstanceScope Lifecycle { get; set; } = ServiceInstanceScope.Transient;

    public ServiceInstanceScope Lifetime { get => Lifecycle; set => Lifecycle = value; }
}
