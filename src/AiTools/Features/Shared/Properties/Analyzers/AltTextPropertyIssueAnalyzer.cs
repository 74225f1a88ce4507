/*
 * Finds the images behind a source property and reports for each one whether its alt text passes
 * the alt text validator. Rich text is parsed as HTML, and every img tag with a src is checked
 * against its own alt attribute. A single image reference, Url or string is checked against the
 * target property's text instead. URLs become content references through the shared
 * routedImageUrls object, and itemCount tells the caller how many images were checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Html.StringParsing;
using EPiServer.DataAbstraction;
using EPiServer.Web;
using EPiServer.Web.Routing;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

internal class AltTextPropertyIssueAnalyzer : IAltTextPropertyIssueAnalyzer
{
    private readonly IUrlResolver _urlResolver;
    private readonly IContentLoader _contentLoader;
    private readonly IAltTextIssueValidator _altTextIssueValidator;

    public AltTextPropertyIssueAnalyzer(IUrlResolver urlResolver, IContentLoader contentLoader, IAltTextIssueValidator altTextIssueValidator)
    {
        _urlResolver = urlResolver;
        _contentLoader = contentLoader;
        _altTextIssueValidator = altTextIssueValidator;
    }

    public IEnumerable<AltTextIssue> ReportIssues(PropertyDataPair.SourceProperty sourceProperty, PropertyData? targetPropertyData, RoutedImageUrlCache routedImageUrls, out int itemCount)
    {
        static string GetAltText(PropertyData? targetPropertyData) => (targetPropertyData?.Value as string)!;

        if (sourceProperty.SourceValue is XhtmlString xhtmlString)
        {
            return GetAltTextIssues(xhtmlString, routedImageUrls, out itemCount);
        }

        itemCount = 0;
        // For a single image the alt text lives in the target property, so one validation covers
        // the whole source value; when there is no target, the validator receives null.
        var isResolved = _altTextIssueValidator.Validate(GetAltText(targetPropertyData)).Type == IssueValidationType.Resolved;

        if (sourceProperty.SourceValue is ContentReference contentReference)
        {
            // References that cannot be loaded, or that do not point to image content, yield no
            // issue and an item count of zero.
            if (!_contentLoader.TryGet<IContent>(contentReference, out var content) ||
                content is not ImageData)
            {
                return Array.Empty<AltTextIssue>();
            }

            return GetAltTextIssues(contentReference, isResolved, out itemCount);
        }

        // Any other value type, including null, yields no issue and a count of zero.
        return sourceProperty.SourceValue switch
        {
            Url url => GetAltTextIssues(url.ToString(), isResolved, routedImageUrls, out itemCount),
            string stringUrl => GetAltTextIssues(stringUrl, isResolved, routedImageUrls, out itemCount),
            _ => Array.Empty<AltTextIssue>()
        };
    }

    private IEnumerable<AltTextIssue> GetAltTextIssues(ContentReference contentReference, bool isResolved, out int itemCount)
    {
        itemCount = 1;

        return
        [
            new AltTextIssue
            {
                // The numeric content id serves as the source link for reference-based images.
                SourceContentLink = contentReference.ID.ToString(),
                ContentReference = contentReference,
                IsResolved = isResolved
            }
        ];
    }

    private IEnumerable<AltTextIssue> GetAltTextIssues(string url, bool isResolved, RoutedImageUrlCache routedImageUrls, out int itemCount)
    {
        itemCount = 1;

        return [GetAltTextIssue(url, isResolved, routedImageUrls)];
    }

    private AltTextIssue GetAltTextIssue(string url, bool isResolved, RoutedImageUrlCache routedImageUrls)
    {
        // Route is passed to the cache as the resolver for url, so every lookup in one report goes
        // through the same routedImageUrls object.
        var contentReference = routedImageUrls.GetOrRoute(url, Route);

        if (contentReference != null)
        {
            return new AltTextIssue
            {
                SourceContentLink = contentReference.ID.ToString(),
                ContentReference = contentReference,
                IsResolved = isResolved
            };
        }

        // When the url does not route to content, the raw url becomes the source link and
        // ContentReference stays null.
        return new AltTextIssue
        {
            SourceContentLink = url,
            IsResolved = isResolved
        };
    }

    private ContentReference? Route(string url)
    {
        return _urlResolver.Route(new UrlBuilder(url))?.ContentLink;
    }

    private IEnumerable<AltTextIssue> GetAltTextIssues(XhtmlString xhtmlString, RoutedImageUrlCache routedImageUrls, out int itemCount)
    {
        itemCount = 0;
        var altTextIssues = new List<AltTextIssue>();

        var htmlDocument = new HtmlDocument();
        htmlDocument.LoadHtml(xhtmlString.ToHtmlString());

        // Img tags with no src, or only whitespace in it, are ignored and not counted.
        foreach (var imgTag in htmlDocument.DocumentNode.Descendants("img").Where(x => !string.IsNullOrWhiteSpace(x.GetAttributeValue("src", null))))
        {
            var altText = imgTag.GetAttributeValue("alt", null);
            var isResolved = _altTextIssueValidator.Validate(altText).Type == IssueValidationType.Resolved;

            var src = imgTag.Attributes["src"].Value;

            // A src ending in .aspx is treated as a permanent link. Its first permanent link guid
            // is resolved to a content reference, and the src is kept as the source link, with a
            // tilde added when it lacks one, so /x.aspx becomes ~/x.aspx.
            if (src.EndsWith(".aspx"))
            {
                var permanentLinkId = new UrlFragment(src).ReferencedPermanentLinkIds.FirstOrDefault();

                // FirstOrDefault yields Guid.Empty when the src holds no permanent link guid; such
                // a tag is neither reported nor counted.
                if (permanentLinkId == Guid.Empty)
                {
                    continue; // We can't resolve the contentReference, let's skip this item.
                }
                
                var contentReference = PermanentLinkUtility.FindContentReference(permanentLinkId);
                var sourceContent = src.StartsWith("~") ? src : "~" + src;
                
                altTextIssues.Add(new AltTextIssue
                {
                    SourceContentLink = sourceContent,
                    ContentReference = contentReference,
                    IsResolved = isResolved
                });
            }
            else
            {
                altTextIssues.Add(GetAltTextIssue(src, isResolved, routedImageUrls));
            }

            // Counted only for tags that produced an issue, so itemCount equals the number of
            // issues returned.
            ++itemCount;
        }

        return altTextIssues;
    }
}

internal class AltTextIssue
{
    public string SourceContentLink { get; set; } = string.Empty;
    public ContentReference? ContentReference { get; set; }
    public bool IsResolved { get; set; }
}
