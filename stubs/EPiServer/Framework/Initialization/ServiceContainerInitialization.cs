// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Initialization;

/// <summary>The CMS's own module that sets up the service container (a dependency marker).</summary>
[InitializableModule]
public class ServiceContainerInitialization : IInitializableModule
{
    public void Initialize(InitializationEngine context) { }

    public void Uninitialize(InitializationEngine context) { }
}
