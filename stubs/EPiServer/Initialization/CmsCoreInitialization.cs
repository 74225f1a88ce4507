// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Framework;
using EPiServer.Framework.Initialization;

namespace EPiServer.Initialization;

/// <summary>The CMS's own core module (a dependency marker; the stand-in's content store is ready before modules run).</summary>
[InitializableModule]
[ModuleDependency(typeof(ServiceContainerInitialization))]
public class CmsCoreInitialization : IInitializableModule
{
    public void Initialize(InitializationEngine context) { }

    public void Uninitialize(InitializationEngine context) { }
}
