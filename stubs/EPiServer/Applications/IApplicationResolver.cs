// Part of the CMS stand-in (EPiServer.*): finds the application of a content item, host or request.
using EPiServer.Core;

namespace EPiServer.Applications;

public interface IApplicationResolver
{
    Application GetByContent(ContentReference contentLink, bool fallbackToWildcard);

    Task<Application> GetByContentAsync(ContentReference contentLink, bool fallbackToWildcard, CancellationToken cancellationToken);

    /// <summary>The application of the current request's host.</summary>
    Application GetByContext();

    Task<Application> GetByContextAsync(CancellationToken cancellationToken);

    ApplicationMatch GetByHostname(string hostname, bool fallbackToWildcard);

    Task<ApplicationMatch> GetByHostnameAsync(string hostname, bool fallbackToWildcard, CancellationToken cancellationToken);
}
