// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Framework.Initialization;

namespace EPiServer.Framework;

public interface IInitializableModule
{
    void Initialize(InitializationEngine context);
    void Uninitialize(InitializationEngine context);
}
