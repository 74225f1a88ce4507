// Part of the CMS stand-in (EPiServer.*): finds the site of a content item, a host name or the request.
using EPiServer.Core;
using Microsoft.AspNetCore.Http;

namespace EPiServer.Web;

public class SiteDefinitionResolver(ISiteDefinitionRepository repository, IContentLoader contentLoader, IHttpContextAccessor httpContextAccessor)
{
    /// <summary>
    /// The site whose start page or site assets folder is the item or one of its ancestors; with
    /// <paramref name="fallbackToWildcard"/>, else the site with the wildcard host ("*").
    /// </summary>
    public SiteDefinition? GetByContent(ContentReference contentLink, bool fallbackToWildcard)
    {
        var sites = repository.List().ToList();
        foreach (var link in AncestorsAndSelf(contentLink))
        {
            var site = sites.FirstOrDefault(s => link.CompareToIgnoreWorkID(s.StartPage) || link.CompareToIgnoreWorkID(s.SiteAssetsRoot));
            if (site != null)
            {
                return site;
            }
        }

        return fallbackToWildcard ? Wildcard(sites) : null;
    }

    /// <summary>The site one of whose hosts is the host name (with or without port).</summary>
    public SiteDefinition? GetByHostname(string hostname, bool fallbackToWildcard, out bool isWildcard)
    {
        isWildcard = false;
        var sites = repository.List().ToList();
        if (!string.IsNullOrEmpty(hostname))
        {
            var site = sites.FirstOrDefault(s => s.Hosts.Any(h => h.Name != "*" && (string.Equals(h.Name, hostname, StringComparison.OrdinalIgnoreCase)
                                                                                 || string.Equals(h.Url?.Host, hostname, StringComparison.OrdinalIgnoreCase))));
            if (site != null)
            {
                return site;
            }
        }

        isWildcard = fallbackToWildcard;
        return fallbackToWildcard ? Wildcard(sites) : null;
    }

    /// <summary>The site of the current request's host; the wildcard site outside a request.</summary>
    public SiteDefinition? GetCurrent()
    {
        var host = httpContextAccessor.HttpContext?.Request.Host;
        return GetByHostname(host?.HasValue == true ? host.Value.Value : string.Empty, true, out _);
    }

    /// <summary>The item and its parents up to the root.</summary>
    public IEnumerable<ContentReference> AncestorsAndSelf(ContentReference contentLink)
    {
        var seen = new HashSet<int>();
        var current = contentLink;
        while (!ContentReference.IsNullOrEmpty(current) && seen.Add(current.ID))
        {
            yield return current;
            if (!contentLoader.TryGet<IContent>(current.ToReferenceWithoutVersion(), LanguageSelector.MasterLanguage(), out var content))
            {
                yield break;
            }

            current = content.ParentLink;
        }
    }

    private static SiteDefinition? Wildcard(List<SiteDefinition> sites)
        => sites.FirstOrDefault(s => s.Hosts.Any(h => h.Name == "*")) ?? (sites.Count == 1 ? sites[0] : null);
}
