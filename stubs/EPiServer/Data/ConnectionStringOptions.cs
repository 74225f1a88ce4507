// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Data;

public class ConnectionStringOptions
{
    public string Name { get; set; } = "EPiServerDB";
    public string ConnectionString { get; set; } = string.Empty;
}
