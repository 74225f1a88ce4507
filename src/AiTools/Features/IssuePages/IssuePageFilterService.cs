/*
 * Resolves a URL or path typed by an editor to content references, for one site or for every site
 * and in one language. FilterByUrl trims the text and returns nothing if it holds a disallowed
 * character or the language cannot be resolved. It then picks the sites to search, and the private
 * iterator walks them one at a time: it makes the text absolute for each site, routes it, loads
 * the content in the chosen culture and keeps only pages and catalog-type content. Results are
 * yielded lazily, so routing and loading happen only as the caller enumerates.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

public class IssuePageFilterService : IIssuePageFilterService
{
    private readonly IUrlResolver _urlResolver;
    private readonly IContentLoader _contentLoader;
    private readonly ISiteDefinitionRepository _siteDefinitionRepository;
    public ILogger Logger;

    public IssuePageFilterService(
        IUrlResolver urlResolver,
        IContentLoader contentLoader,
        ISiteDefinitionRepository siteDefinitionRepository
    )
    {
        _urlResolver = urlResolver;
        _contentLoader = contentLoader;
        _siteDefinitionRepository = siteDefinitionRepository;
        Logger = LogManager.GetLogger(typeof(IssuePageFilterService));
    }

    public IEnumerable<ContentReference> FilterByUrl(
        string searchTextOrUrl,
        Guid? siteDefinitionId = null,
        string? language = null
    )
    {
        // A null argument throws here rather than returning an empty result.
        searchTextOrUrl = searchTextOrUrl.Trim();
        var hasUnsafeUrlChars = _urlSafeRegex.IsMatch(searchTextOrUrl);

        // Any character outside the regex's allowed set rejects the whole input, for example
        // "/about us" because of its space.
        if (
            hasUnsafeUrlChars
            || !CultureHelpers.TryGetCultureInfo(language, out var cultureInfo)
        )
        {
            return [];
        }

        return SearchDescendantsAndSelfByExactUrl(
            searchTextOrUrl,
            siteDefinitionId,
            cultureInfo
        );
    }

    public IEnumerable<ContentReference> SearchDescendantsAndSelfByExactUrl(
        string searchText,
        Guid? siteDefinitionId,
        CultureInfo cultureInfo
    )
    {
        // An id that matches no site definition falls back to searching every site rather than
        // returning nothing.
        var definitions = _siteDefinitionRepository.List().ToList();
        var siteDefinition = siteDefinitionId == null
            ? null
            : definitions.FirstOrDefault(x => x.Id == siteDefinitionId);

        var siteDefinitions =
            siteDefinition != null
                ? [siteDefinition]
                : definitions;

        return SearchDescendantsAndSelfByExactUrl(
            searchText,
            siteDefinitions,
            cultureInfo
        );
    }

    static string NormalizeUrl(string url, SiteDefinition siteDefinition,
        CultureInfo cultureInfo)
    {
        var primaryHost = siteDefinition.GetPrimaryHost(cultureInfo);
        // With a primary host for the culture, the base is rebuilt from its scheme and authority
        // alone, which drops any path. Without one, the site URL is used.
        var baseUrl = primaryHost == null
            ? siteDefinition.SiteUrl
            : new Uri($"{GetScheme(primaryHost.Url)}://{primaryHost.Authority}".TrimEnd('/'));

        return Uri.TryCreate(url, UriKind.Absolute, out _) && url.Contains("://")
            ? url
            : $"{baseUrl.Scheme}://{baseUrl.Authority}/{url.TrimStart('/')}";
    }

    static string GetScheme(Uri uri)
    {
        return string.IsNullOrEmpty(uri.Scheme) ? Uri.UriSchemeHttps : uri.Scheme; // Default til https
    }

    /// <summary>
    /// Every PageData is accepted. Other content passes only if some class in its inheritance chain
    /// has one of the three catalog type names. The match is by simple name, so a class with that
    /// name in any namespace counts.
    /// </summary>
    private bool IsValidContent(IContent content)
    {
        if (content is PageData)
        {
            return true;
        }

        // Check base types
        var type = content.GetType();
        while (type != null && type != typeof(object))
        {
            if (type.Name == "EntryContentBase"
                || type.Name == "NodeContent"
                || type.Name == "CatalogContentBase")
            {
                return true;
            }

            type = type.BaseType;
        }

        return false;
    }

    /// <summary>
    /// Matches one character that is not a letter, digit or one of / . _ ? # = &amp; : @ -, so
    /// percent-escapes, spaces and non-ASCII text never match any page.
    /// </summary>
    private static readonly Regex _urlSafeRegex = new(
        @"[^a-zA-Z0-9/\._?#=&:\@-]",
        RegexOptions.Compiled
    );

    private IEnumerable<ContentReference> SearchDescendantsAndSelfByExactUrl(
        string searchText,
        IEnumerable<SiteDefinition> siteDefinitions,
        CultureInfo cultureInfo
    )
    {
        // An absolute URL reaches every site unchanged, so the same reference can be yielded once
        // for each site searched.
        foreach (var siteDefinition in siteDefinitions)
        {
            var url = NormalizeUrl(searchText, siteDefinition, cultureInfo);
            var resolvedContent = _urlResolver.Route(new UrlBuilder(url));
            // A URL that does not route on this site is skipped, not treated as an error.
            if (resolvedContent == null)
            {
                continue;
            }

            // Content with no version in the requested culture fails TryGet and is dropped.
            if (_contentLoader.TryGet<IContent>(
                    resolvedContent.ContentLink,
                    cultureInfo,
                    out var content
                )
                && IsValidContent(content)
            )
            {
                yield return content.ContentLink;
            }
        }
    }
}
