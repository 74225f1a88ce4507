// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Initialization;

/// <summary>Handed to the initialization modules at start.</summary>
public class InitializationEngine(IServiceProvider services)
{
    public IServiceProvider Services { get; } = services;
}
