/*
 * Turns content references into three kinds of links: a CMS edit link built from the resolver's
 * edit base URL, a public link from the CMS URL resolver, and an absolute preview link. Edit and
 * public links can get a site host in front, chosen by GetSiteUrl. GetSiteUrl falls back from the
 * culture's primary host to the application's first primary host, and then to the application URL.
 * When no site is passed, the public link finds the site from the content itself, and it adds the
 * host only to links that are not already absolute.
 */
using System.Globalization;
using EPiServer;
using EPiServer.Applications;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.Web.Routing;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Infrastructure;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

/// <summary>
/// Builds CMS edit, public and preview URLs for content.
/// </summary>
public class OptimizelyUrlHelper
{
    private readonly IOptimizelyUrlResolver
        _optimizelyUrlResolver; // resolver that provides the CMS edit URL

    private readonly IUrlResolver
        _episerverUrlResolver; // the CMS URL resolver for public and preview URLs

    /// <summary>
    /// Finds the site a content item belongs to; only GetPublicUrl uses it, and only when the
    /// caller passes no site.
    /// </summary>
    private readonly UnifiedApplicationResolver _unifiedApplicationResolver;

    public OptimizelyUrlHelper(IOptimizelyUrlResolver optimizelyUrlResolver, IUrlResolver urlResolver,
        UnifiedApplicationResolver unifiedApplicationResolver)
    {
        _optimizelyUrlResolver = optimizelyUrlResolver;
        _episerverUrlResolver = urlResolver;
        _unifiedApplicationResolver = unifiedApplicationResolver;
    }

    /// <summary>
    /// Editorial URL. Pass <paramref name="unifiedApplication"/> to prefix the URL with that
    /// site's URL. Without it, returns the edit URL as resolved, without a site prefix.
    /// </summary>
    public string GetEditorialUrl(ContentReference contentReference, string language,
        UnifiedApplication? unifiedApplication = null)
    {
        // The edit link is a path with query and fragment; it stays relative unless a site is
        // given.
        var relativeUrl = GetRelativeEditorialUrl(contentReference, language);
        if (unifiedApplication is null)
        {
            return relativeUrl;
        }

        // Trim strips slashes at both ends of the host URL, so no trailing slash from the host
        // sits before the edit path.
        var siteUrl = GetSiteUrl(unifiedApplication, language).Trim('/');
        return siteUrl + relativeUrl;
    }

    /// <summary>
    /// Host URL for a site + language. Primary host for the culture → first primary host of the
    /// application → application URL.
    /// </summary>
    public string GetSiteUrl(UnifiedApplication unifiedApplication, string language)
    {
        // CreateSpecificCulture maps a neutral name such as "en" to a specific culture, and it
        // throws for a name .NET does not recognise.
        var culture = CultureInfo.CreateSpecificCulture(language);

        var primaryHost = unifiedApplication.GetPrimaryHost(culture);
        if (primaryHost is not null)
        {
            // A culture host with no URL gives an empty string; the fallbacks below are not tried.
            return primaryHost.Url?.ToString() ?? string.Empty;
        }

        // no primary host for the culture → first primary host among the application's hosts
        var hostUrl = unifiedApplication.Application
            .GetHosts()
            ?.FirstOrDefault(x => x.Type == ApplicationHostType.Primary)
            ?.Url;
        if (hostUrl is not null)
        {
            return hostUrl.ToString();
        }

        // This is the last fallback; the result is empty when the application has no URL either.
        return unifiedApplication.Url?.ToString() ?? string.Empty;
    }

    public string GetPublicUrl(ContentReference contentReference, string language,
        UnifiedApplication? unifiedApplication = null)
    {
        var publicUrl = _episerverUrlResolver.GetUrl(contentReference, language);
        if (string.IsNullOrEmpty(publicUrl))
        {
            return string.Empty;
        }

        // Absolute URLs are returned as they are; relative ones get the site URL as prefix.
        var localSiteDefinition = unifiedApplication ?? _unifiedApplicationResolver.GetByContent(contentReference, true);
        // Uri.UriSchemeHttp is "http", which is a prefix of "https", so any link starting with
        // either scheme counts as absolute, in any letter case.
        var isRelativeUrl = !publicUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) &&
                            !publicUrl.StartsWith(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);

        // With no site found, a relative path is returned without a host.
        if (localSiteDefinition == null || !isRelativeUrl)
        {
            return publicUrl;
        }

        return GetSiteUrl(localSiteDefinition, language).Trim('/') + publicUrl;
    }
    
    public string GetPreviewUrl(ContentReference contentReference, string language)
    {
        // ForceAbsolute makes the resolver include the host itself, so no site prefix is added
        // here, unlike the edit and public links.
        return _episerverUrlResolver.GetUrl(contentReference, language, new UrlResolverArguments
        {
            ContextMode = ContextMode.Preview,
            ForceAbsolute = true
        });
    }

    /// <summary>
    /// Trims a URL and ensures it ends with a single trailing slash.
    /// </summary>
    /// <param name="url">The URL value to normalize.</param>
    /// <returns>The normalized URL or an empty string when value is null, empty or whitespace.</returns>
    public string NormalizeUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return string.Empty;
        }

        // All trailing slashes are removed before exactly one is added; for example "  /news//  "
        // becomes "/news/".
        return url.Trim().TrimEnd('/') + "/";
    }

    private string GetRelativeEditorialUrl(ContentReference contentReference, string language)
    {
        var editorUri = _optimizelyUrlResolver.Resolve();
        // The language goes in the query string; the content reference, in its string form,
        // follows the epi.cms.contentdata context in the fragment, which browsers do not send to
        // the server.
        return $"{editorUri.EditUrl}?language={language}#context=epi.cms.contentdata:///{contentReference}";
    }
}
