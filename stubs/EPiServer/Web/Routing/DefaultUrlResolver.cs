// Part of the CMS stand-in (EPiServer.*): the URL scheme of the sites served by the example host.
#nullable disable
using System.Globalization;
using System.Text;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Microsoft.Extensions.Options;

namespace EPiServer.Web.Routing;

/// <summary>
/// Pages: <c>/{language}/{segment}/.../</c> below their site's start page (the start page is
/// <c>/{language}/</c>); a segment is the page name in that language, lower-cased, with every run of
/// other characters than letters and digits made one "-". Media: <c>/globalassets/...</c> or
/// <c>/siteassets/...</c> by folder names, else <c>/contentassets/{guid}/{name}</c>. Edit and preview
/// links: <c>{edit url}Content{path},,{id}/?epieditmode=true|false</c>. Blocks and folders have no URL.
/// Absolute URLs take the site's primary host for the language, else its site URL.
/// </summary>
public class DefaultUrlResolver(
    IContentLoader contentLoader,
    ILanguageBranchRepository languageBranchRepository,
    SiteDefinitionResolver siteDefinitionResolver,
    SystemDefinition systemDefinition,
    IOptions<UIOptions> uiOptions) : UrlResolver
{
    private const string GlobalAssets = "globalassets";
    private const string SiteAssets = "siteassets";
    private const string ContentAssets = "contentassets";

    public override string GetUrl(ContentReference contentLink, string language, UrlResolverArguments urlResolverArguments)
    {
        var arguments = urlResolverArguments ?? new UrlResolverArguments();
        if (ContentReference.IsNullOrEmpty(contentLink)
            || !contentLoader.TryGet<IContent>(contentLink, Selector(language), out var content))
        {
            return null;
        }

        var site = siteDefinitionResolver.GetByContent(content.ContentLink, false) ?? siteDefinitionResolver.GetCurrent();
        var languageName = (content as ILocalizable)?.Language?.Name;
        languageName = string.IsNullOrEmpty(languageName) ? language : languageName;
        var path = content switch
        {
            MediaData => MediaPath(content, site),
            PageData => PagePath(content, site, languageName),
            _ => null,
        };
        if (path == null)
        {
            return null;
        }

        if (arguments.ContextMode is ContextMode.Edit or ContextMode.Preview)
        {
            var edit = arguments.ContextMode == ContextMode.Edit ? "true" : "false";
            path = $"{EditRoot()}Content{path.TrimEnd('/')},,{content.ContentLink.ID}/?epieditmode={edit}";
        }

        if (!arguments.ForceAbsolute || site == null)
        {
            return path;
        }

        var culture = string.IsNullOrEmpty(languageName) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(languageName);
        var baseUrl = site.GetPrimaryHost(culture)?.Url ?? site.SiteUrl;
        // The path keeps its language segment even when the chosen primary host is bound to that
        // language, unlike the CMS, which leaves the segment out of URLs on such a host.
        return new Uri(baseUrl, path).AbsoluteUri;
    }

    /// <summary>
    /// This stub never reads contextMode: an edit or preview link is recognised only by its ",,"
    /// segment, whatever mode is passed, whereas the CMS router routes in the mode it is given.
    /// </summary>
    public override IContent Route(UrlBuilder urlBuilder, ContextMode contextMode)
    {
        if (urlBuilder == null)
        {
            return null;
        }

        var segments = urlBuilder.Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
        var editRoot = EditRoot().Trim('/').Split('/').Append("Content").ToList();
        var commas = segments.FindIndex(s => s.Contains(",,"));
        if (commas >= 0)
        {
            // An edit or preview link: the id follows ",,".
            var id = segments[commas][(segments[commas].IndexOf(",,", StringComparison.Ordinal) + 2)..];
            var language = segments.Skip(StartsWith(segments, editRoot) ? editRoot.Count : 0).FirstOrDefault()?.Split(",,")[0];
            return ContentReference.TryParse(id, out var link) && contentLoader.TryGet<IContent>(link, Selector(IsLanguage(language) ? language : null), out var edited)
                ? edited
                : null;
        }

        if (segments.Count >= 2 && string.Equals(segments[0], "link", StringComparison.OrdinalIgnoreCase))
        {
            var linked = PermanentLinkUtility.FindContentReference(PermanentLinkUtility.GetGuid(urlBuilder.Path));
            return contentLoader.TryGet<IContent>(linked, LanguageSelector.MasterLanguage(), out var permanent) ? permanent : null;
        }

        var site = string.IsNullOrEmpty(urlBuilder.Host)
            ? siteDefinitionResolver.GetCurrent()
            : siteDefinitionResolver.GetByHostname(urlBuilder.Port is > 0 and not 80 and not 443 ? $"{urlBuilder.Host}:{urlBuilder.Port}" : urlBuilder.Host, true, out _)
              ?? siteDefinitionResolver.GetByHostname(urlBuilder.Host, true, out _);
        if (segments.Count > 0 && segments[0].ToLowerInvariant() is GlobalAssets or SiteAssets)
        {
            var root = segments[0].ToLowerInvariant() == GlobalAssets ? systemDefinition.GlobalAssetsRoot : site?.SiteAssetsRoot;
            return Walk(root, segments.Skip(1), null, s => s);
        }

        if (segments.Count >= 3 && segments[0].ToLowerInvariant() == ContentAssets)
        {
            return Guid.TryParse(segments[1], out var owner)
                ? contentLoader.GetChildren<IContent>(PermanentLinkUtility.FindContentReference(owner))
                    .FirstOrDefault(c => string.Equals(c.Name, segments[2], StringComparison.OrdinalIgnoreCase))
                : null;
        }

        if (site == null)
        {
            return null;
        }

        string pageLanguage = null;
        if (segments.Count > 0 && IsLanguage(segments[0]))
        {
            pageLanguage = segments[0];
            segments.RemoveAt(0);
        }

        return Walk(site.StartPage, segments, pageLanguage, Segment);
    }

    public override string GetPermanent(string url, bool throwOnInvalidUrl)
    {
        if (PermanentLinkUtility.GetGuid(url) != Guid.Empty)
        {
            return url;
        }

        var content = string.IsNullOrEmpty(url) ? null : Route(new UrlBuilder(url));
        if (content == null)
        {
            return throwOnInvalidUrl ? throw new ArgumentException($"'{url}' leads to no content.", nameof(url)) : url;
        }

        return PermanentLinkUtility.GetPermanentLinkVirtualPath(content.ContentGuid);
    }

    /// <summary>A page name as a URL segment: "About us!" gives "about-us".</summary>
    public static string Segment(string name)
    {
        var builder = new StringBuilder();
        foreach (var c in (name ?? string.Empty).ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(c))
            {
                builder.Append(c);
            }
            else if (builder.Length > 0 && builder[^1] != '-')
            {
                builder.Append('-');
            }
        }

        return builder.ToString().TrimEnd('-');
    }

    private string PagePath(IContent content, SiteDefinition site, string language)
    {
        if (site == null)
        {
            return null;
        }

        var segments = new List<string>();
        foreach (var link in siteDefinitionResolver.AncestorsAndSelf(content.ContentLink))
        {
            if (link.CompareToIgnoreWorkID(site.StartPage))
            {
                segments.Reverse();
                var prefix = string.IsNullOrEmpty(language) ? "/" : $"/{language}/";
                return prefix + string.Concat(segments.Select(s => Uri.EscapeDataString(s) + "/"));
            }

            // Each segment is derived from the page name in that language on every call, and Route
            // matches pages the same way through Segment, unlike the CMS, which uses the URL
            // segment stored on each page.
            segments.Add(Segment(contentLoader.TryGet<IContent>(link, Selector(language), out var item) ? item.Name : string.Empty));
        }

        return null;
    }

    private string MediaPath(IContent content, SiteDefinition site)
    {
        var names = new List<string>();
        foreach (var link in siteDefinitionResolver.AncestorsAndSelf(content.ContentLink))
        {
            string root = link.CompareToIgnoreWorkID(systemDefinition.GlobalAssetsRoot) ? GlobalAssets
                : site != null && link.CompareToIgnoreWorkID(site.SiteAssetsRoot) ? SiteAssets
                : null;
            if (root != null)
            {
                names.Reverse();
                return $"/{root}/" + string.Join("/", names.Select(Uri.EscapeDataString));
            }

            if (contentLoader.TryGet<IContent>(link, LanguageSelector.MasterLanguage(), out var item))
            {
                if (item is ContentAssetFolder folder && !link.CompareToIgnoreWorkID(content.ContentLink))
                {
                    return $"/{ContentAssets}/{folder.ContentOwnerID:N}/{Uri.EscapeDataString(content.Name)}";
                }

                names.Add(item.Name);
            }
        }

        return null;
    }

    /// <summary>Follows the segments down from the root, matching each child by the key of its name.</summary>
    private IContent Walk(ContentReference root, IEnumerable<string> segments, string language, Func<string, string> key)
    {
        if (ContentReference.IsNullOrEmpty(root) || !contentLoader.TryGet<IContent>(root, Selector(language), out var current))
        {
            return null;
        }

        foreach (var segment in segments)
        {
            IContent next = null;
            foreach (var child in contentLoader.GetChildren<IContent>(current.ContentLink))
            {
                if (contentLoader.TryGet<IContent>(child.ContentLink, Selector(language), out var localized)
                    && string.Equals(key(localized.Name), key(segment), StringComparison.OrdinalIgnoreCase))
                {
                    next = localized;
                    break;
                }
            }

            if (next == null)
            {
                return null;
            }

            current = next;
        }

        return current;
    }

    private bool IsLanguage(string segment)
        => !string.IsNullOrEmpty(segment)
           && languageBranchRepository.ListEnabled().Any(l => string.Equals(l.LanguageID, segment, StringComparison.OrdinalIgnoreCase));

    private string EditRoot()
    {
        var root = uiOptions.Value.EditUrl.ToString().Trim('~');
        return root.EndsWith('/') ? root : root + "/";
    }

    private static LanguageSelector Selector(string language)
        => string.IsNullOrEmpty(language) ? LanguageSelector.MasterLanguage() : new LanguageSelector(language);

    private static bool StartsWith(List<string> segments, List<string> prefix)
        => segments.Count >= prefix.Count && prefix.Select((p, i) => string.Equals(p, segments[i], StringComparison.OrdinalIgnoreCase)).All(x => x);
}
