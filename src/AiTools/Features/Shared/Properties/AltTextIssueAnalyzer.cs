/*
 * Turns a property's source value into AltTextIssue records for images lacking alt text. Rich text
 * is parsed with HtmlAgilityPack, and every img that has a src but a blank alt becomes one issue;
 * reference, URL and string values become a single issue only while the paired target property is
 * still empty. Links are resolved to content through IUrlResolver or a permanent-link lookup, and
 * unresolved ones keep only the raw link.
 */
using EPiServer.Core.Html.StringParsing;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Exceptions;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Web;
using EPiServer.Web.Routing;
using HtmlAgilityPack;

internal class AltTextIssueAnalyzer : IAltTextIssueAnalyzer
{
    private readonly IUrlResolver _urlResolver;

    public AltTextIssueAnalyzer(IUrlResolver urlResolver)
    {
        _urlResolver = urlResolver;
    }

    public IEnumerable<AltTextIssue> GetAltTextIssues(
        object sourceData,
        PropertyData? targetPropertyData)
    {
        switch (sourceData)
        {
            case XhtmlString xhtmlString:
                return GetAltTextIssues(xhtmlString);
            // Rich text is scanned whatever targetPropertyData holds, while the other kinds count
            // only while the target has no value; for example, a ContentReference whose target
            // already stores alt text falls through to the empty result.
            case ContentReference refValue when
                targetPropertyData?.Value == null:
                return GetAltTextIssues(refValue);
            case Url urlValue when
                targetPropertyData?.Value == null:
                return GetAltTextIssues(urlValue.ToString());
            case string stringValue when
                targetPropertyData?.Value == null:
                return GetAltTextIssues(stringValue);
        }

        return Enumerable.Empty<AltTextIssue>();
    }

    /// <summary>
    /// Always yields exactly one issue, using the reference's ID as text; for example, ID 42 gives
    /// SourceContentLink "42".
    /// </summary>
    public IEnumerable<AltTextIssue> GetAltTextIssues(ContentReference contentReference)
    {
        yield return new AltTextIssue
        {
            SourceContentLink = contentReference.ID.ToString(),
            ContentReference = contentReference,
        };
    }

    /// <summary>
    /// This is an iterator, so routing runs only when the caller enumerates the result.
    /// </summary>
    public IEnumerable<AltTextIssue> GetAltTextIssues(string url)
    {
        var content = _urlResolver.Route(new UrlBuilder(url));

        // An unroutable URL still counts as an issue; it carries the URL itself and no
        // ContentReference.
        if (content == null)
        {
            yield return new AltTextIssue
            {
                SourceContentLink = url
            };

            yield break;
        }

        yield return new AltTextIssue
        {
            SourceContentLink = content.ContentLink.ID.ToString(),
            ContentReference = content.ContentLink,
        };
    }

    public IEnumerable<AltTextIssue> GetAltTextIssues(XhtmlString xhtmlString)
    {
        var document = new HtmlDocument();
        document.LoadHtml(xhtmlString.ToHtmlString());
        
        // Matches img elements whose alt is missing or whitespace and whose src is non-blank; for
        // example, alt=" " qualifies, while an img with no src is skipped.
        var imageNodes = document.DocumentNode.Descendants("img")
            .Where(x => string.IsNullOrWhiteSpace(x.GetAttributeValue("alt", null)) &&
                        !string.IsNullOrWhiteSpace(x.GetAttributeValue("src", null)));

        foreach (var imageNode in imageNodes)
        {
            var sourceElementUrl = imageNode.Attributes["src"].Value;

            // Links ending in .aspx are read as permanent links, and their GUID comes from the URL
            // fragment instead of routing.
            if (sourceElementUrl.EndsWith(".aspx"))
            {
                var urlFragment = new UrlFragment(sourceElementUrl);
                var referencedPermanentLinkId =
                    urlFragment.ReferencedPermanentLinkIds.FirstOrDefault();

                // A link without a permanent-link GUID produces no issue at all.
                if (referencedPermanentLinkId == Guid.Empty)
                {
                    continue;
                }

                var contentReference = PermanentLinkUtility
                    .FindContentReference(
                        referencedPermanentLinkId);

                // Adds a leading ~ unless one is already there; for example, "/a/b.aspx" is stored
                // as "~/a/b.aspx".
                var sourceContentLink = sourceElementUrl.StartsWith("~")
                    ? sourceElementUrl
                    : $"~{sourceElementUrl}";

                yield return new AltTextIssue
                {
                    SourceContentLink = sourceContentLink,
                    ContentReference = contentReference,
                };

                continue;
            }

            // Other src values are routed. Resolved ones use the content ID as the link, so two
            // URLs for the same image give the same SourceContentLink.
            var content = _urlResolver.Route(new UrlBuilder(sourceElementUrl));

            if (content == null)
            {
                yield return new AltTextIssue
                {
                    SourceContentLink = sourceElementUrl
                };

                continue;
            }
            yield return new AltTextIssue
            {
                SourceContentLink = content.ContentLink.ID.ToString(),
                ContentReference = content.ContentLink,
            };
        }
    }
}
