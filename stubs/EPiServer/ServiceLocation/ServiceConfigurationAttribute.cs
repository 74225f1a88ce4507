// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.ServiceLocation;

/// <summary>Registers the class in the container (picked up by the stand-in's type scan).</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ServiceConfigurationAttribute : Attribute
{
    public ServiceConfigurationAttribute() { }

    public ServiceConfigurationAttribute(Type serviceType) => ServiceType = serviceType;

    public Type? ServiceType { get; set; }

    public ServiceInstanceScope Lifecycle { get; set; } = ServiceInstanceScope.Transient;

    public ServiceInstanceScope Lifetime { get => Lifecycle; set => Lifecycle = value; }

    public bool IncludeServiceAccessor { get; set; }
}
