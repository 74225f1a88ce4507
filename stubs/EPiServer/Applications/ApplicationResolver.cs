// Part of the CMS stand-in (EPiServer.*): finds the application (site) of content, a host or the request.
#nullable disable
using EPiServer.Core;
using EPiServer.Web;

namespace EPiServer.Applications;

public class ApplicationResolver(SiteDefinitionResolver siteDefinitionResolver) : IApplicationResolver
{
    public Application GetByContent(ContentReference contentLink, bool fallbackToWildcard)
        => ToApplication(siteDefinitionResolver.GetByContent(contentLink, fallbackToWildcard));

    public Task<Application> GetByContentAsync(ContentReference contentLink, bool fallbackToWildcard, CancellationToken cancellationToken)
        => Task.FromResult(GetByContent(contentLink, fallbackToWildcard));

    public Application GetByContext() => ToApplication(siteDefinitionResolver.GetCurrent());

    public Task<Application> GetByContextAsync(CancellationToken cancellationToken) => Task.FromResult(GetByContext());

    public ApplicationMatch GetByHostname(string hostname, bool fallbackToWildcard)
    {
        var site = siteDefinitionResolver.GetByHostname(hostname, fallbackToWildcard, out var isWildcard);
        return new ApplicationMatch(ToApplication(site), site != null && isWildcard);
    }

    public Task<ApplicationMatch> GetByHostnameAsync(string hostname, bool fallbackToWildcard, CancellationToken cancellationToken)
        => Task.FromResult(GetByHostname(hostname, fallbackToWildcard));

    private static Application ToApplication(SiteDefinition site) => site == null ? null : new Website(site);
}
