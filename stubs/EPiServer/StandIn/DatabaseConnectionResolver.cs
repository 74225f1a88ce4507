// Part of the CMS stand-in (EPiServer.* is not served here): the CMS database connection, from settings (ConnectionStrings:EPiServerDB).
using EPiServer.Data;
using EPiServer.Data.Providers.Internal;
using Microsoft.Extensions.Configuration;

namespace EPiServer.StandIn;

public class DatabaseConnectionResolver(IConfiguration configuration) : IDatabaseConnectionResolver
{
    public const string ConnectionStringName = "EPiServerDB";

    public ConnectionStringOptions Resolve() => new()
    {
        Name = ConnectionStringName,
        ConnectionString = configuration.GetConnectionString(ConnectionStringName)
            ?? throw new InvalidOperationException($"The connection string '{ConnectionStringName}' is not set (ConnectionStrings:{ConnectionStringName})."),
    };
}
