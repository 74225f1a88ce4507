// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Data;

namespace EPiServer.Data.Providers.Internal;

public interface IDatabaseConnectionResolver
{
    ConnectionStringOptions Resolve();
}
