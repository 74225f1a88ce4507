// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Framework.Initialization;

/// <summary>What an initialization module gets at start: the host's services.</summary>
public class InitializationEngine
{
    public InitializationEngine(IServiceProvider services) => Services = services;

    public IServiceProvider Services { get; }
}
