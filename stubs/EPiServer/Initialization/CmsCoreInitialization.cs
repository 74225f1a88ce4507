// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
namespace EPiServer.Initialization;

/// <summary>The module that starts the CMS core; others depend on it to run after it.</summary>
[InitializableModule]
[ModuleDependency(typeof(ServiceContainerInitialization))]
public class CmsCoreInitialization : IInitializableModule
{
    public void Initialize(InitializationEngine context) { }
    public void Uninitialize(InitializationEngine context) { }
}
