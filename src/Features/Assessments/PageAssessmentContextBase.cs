/*
 * Parses the supplied HTML once in the constructor and defers all DOM extraction to a lazy
 * snapshot built by the derived class's BuildSnapshot override. The shown override calls
 * ProcessCommonData, which fills the shared snapshot fields and also assigns ContentNodes as a
 * side effect. The shared fields are title, meta and Open Graph tags, headings, images, body text
 * and its word tokens, structured data, and the first usable meta refresh. The public data
 * properties forward to that snapshot, so the first read of any of them runs the whole extraction.
 * LanguageSelector and Content are resolved separately on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Schemas;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

/// <summary>
/// TPageDomSnapshot lets a subclass add its own extracted fields on top of the shared ones filled
/// by ProcessCommonData.
/// </summary>
public abstract class PageAssessmentContextBase<TPageDomSnapshot> : IPageAssessmentContext
    where TPageDomSnapshot : IPageDomSnapshot
{
    // Lazy DOM snapshot for extracted page data
    protected readonly Lazy<TPageDomSnapshot> _snapshot;
    
    public abstract AssessmentType Type { get; }
    
    protected abstract TPageDomSnapshot BuildSnapshot();
    
    protected TPageDomSnapshot Snapshot => _snapshot.Value;

    public ContentReference ContentReference { get; }
    public string ContentLanguage { get; }
    public string PreviewUrl { get; }
    public string PublicUrl { get; }
    /// <summary>
    /// Preview-rendered HTML is reported against the preview address, and anything else against the
    /// public one.
    /// </summary>
    public string Url => IsPreviewHtml ? PreviewUrl : PublicUrl;
    public string Html { get; }
    public HtmlDocument Document { get; }
    public bool IsPreviewHtml { get; }
    /// <summary>
    /// Preview HTML narrows the scope to Preview; subclasses may override this.
    /// </summary>
    public virtual AssessmentScope Scope => IsPreviewHtml ? AssessmentScope.Preview : AssessmentScope.All;

    /// <summary>
    /// Stays an empty list until the snapshot is built, because only ProcessCommonData assigns it;
    /// read any snapshot-backed property first if these nodes are needed.
    /// </summary>
    public IList<HtmlNode> ContentNodes { get; protected set; } = new List<HtmlNode>();

    protected PageAssessmentContextBase(ContentReference contentReference, string contentLanguage, string previewUrl, string publicUrl, string html, bool isPreviewHtml)
    {
        ContentReference = contentReference;
        ContentLanguage = contentLanguage;
        PreviewUrl = previewUrl;
        PublicUrl = publicUrl;
        Html = html;
        IsPreviewHtml = isPreviewHtml;

        var doc = new HtmlDocument();
        doc.LoadHtml(Html);
        Document = doc;

        // ExecutionAndPublication runs BuildSnapshot at most once, even under concurrent first
        // reads. The delegate is only invoked after construction, so fields set by derived
        // constructors are already available to BuildSnapshot.
        _snapshot = new Lazy<TPageDomSnapshot>(BuildSnapshot, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    // DOM-extracted data (cached)
    public string Title => Snapshot.Title;
    public string MetaDescription => Snapshot.MetaDescription;
    public string OpenGraphTitle => Snapshot.OpenGraphTitle;
    public string OpenGraphDescription => Snapshot.OpenGraphDescription;
    public IReadOnlyList<string> OpenGraphImages => Snapshot.OpenGraphImages;
    public IReadOnlyList<string> H1 => Snapshot.H1;
    public IReadOnlyList<string> H2 => Snapshot.H2;
    public IReadOnlyList<string> H3 => Snapshot.H3;
    public IReadOnlyList<string> H4 => Snapshot.H4;
    public IReadOnlyList<string> H5 => Snapshot.H5;
    public IReadOnlyList<string> H6 => Snapshot.H6;
    public string ContentText => Snapshot.ContentText;
    public IReadOnlyList<string> NormalizedContentWords => Snapshot.NormalizedContentWords;

    public IReadOnlyList<AssessmentImage> Images => Snapshot.Images;

    public IReadOnlyList<ICreativeWork> CreativeWorks => Snapshot.CreativeWorks;
    public MetaRefreshDirective FirstValidMetaRefresh => Snapshot.FirstValidMetaRefresh;
    
    // On-demand helpers
    public LanguageSelector LanguageSelector => _languageSelector ??= new LanguageSelector(this.ContentLanguage);

    /// <summary>
    /// A failed TryGet yields null, and since ??= tests for null, a missing item is looked up again
    /// on every read.
    /// </summary>
    public IContent Content => _content ??=
        ServiceLocator.Current.GetInstance<IContentLoader>().TryGet<IContent>(this.ContentReference, LanguageSelector, out var content)
            ? content
            : null;


    // Caches
    private LanguageSelector _languageSelector;
    private IContent _content;

    protected void ProcessCommonData(HtmlNode root, IPageDomSnapshot snapshot)
    {
        // Only a title directly under html/head counts. Absent elements give null rather than an
        // empty string, and DecodeHtmlText turns entities into characters and trims.
        snapshot.Title = DecodeHtmlText(root.SelectSingleNode("/html/head/title")?.InnerText);
        snapshot.MetaDescription = root.SelectSingleNode("//meta[@name='description']")?.GetAttributeValue("content", null) is { } metaDescription
            ? DecodeHtmlText(metaDescription)
            : null;
        // og:title is accepted in either the property or the name attribute, and only the first
        // matching meta is used.
        snapshot.OpenGraphTitle = root.SelectSingleNode("//meta[@property='og:title' or @name='og:title']")?.GetAttributeValue("content", null) is { } openGraphTitle
            ? DecodeHtmlText(openGraphTitle)
            : null;
        snapshot.OpenGraphDescription = root.SelectSingleNode("//meta[@property='og:description' or @name='og:description']")?.GetAttributeValue("content", null) is { } openGraphDescription
            ? DecodeHtmlText(openGraphDescription)
            : null;
        // Unlike the single-value tags, every og:image is kept in document order, matched
        // case-insensitively, and entries with missing or blank content are dropped.
        snapshot.OpenGraphImages = root.Descendants("meta")
            .Where(m => m.GetAttributeValue("property", "").Equals("og:image", StringComparison.OrdinalIgnoreCase) 
                        || m.GetAttributeValue("name", "").Equals("og:image", StringComparison.OrdinalIgnoreCase))
            .Select(m => m.GetAttributeValue("content", null))
            .Select(DecodeHtmlText)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Select(v => v)
            .ToList();

        // Headings keep document order, and empty headings stay in the list as empty strings.
        snapshot.H1 = root.Descendants("h1").Select(n => DecodeHtmlText(n.InnerText)).ToList();
        snapshot.H2 = root.Descendants("h2").Select(n => DecodeHtmlText(n.InnerText)).ToList();
        snapshot.H3 = root.Descendants("h3").Select(n => DecodeHtmlText(n.InnerText)).ToList();
        snapshot.H4 = root.Descendants("h4").Select(n => DecodeHtmlText(n.InnerText)).ToList();
        snapshot.H5 = root.Descendants("h5").Select(n => DecodeHtmlText(n.InnerText)).ToList();
        snapshot.H6 = root.Descendants("h6").Select(n => DecodeHtmlText(n.InnerText)).ToList();

        // Each img becomes one entry; missing attributes stay null, and width and height remain
        // unparsed strings.
        snapshot.Images = root.Descendants("img")
            .Select(i => new AssessmentImage(
                DecodeHtmlText(i.GetAttributeValue("src", null)),
                DecodeHtmlText(i.GetAttributeValue("alt", null)),
                DecodeHtmlText(i.GetAttributeValue("width", null)),
                DecodeHtmlText(i.GetAttributeValue("height", null))
            ))
            .ToList();

        // Extract content text with semantic context: prefer <main> or <article>, otherwise use the default content nodes
        var contentNodes = HtmlDocumentHelpers.ExtractContentNodes(root, "main", "article").ToList();
        // Falls back to the helper's default nodes only when the page has neither main nor article
        // content.
        if (!contentNodes.Any())
        {
            contentNodes = HtmlDocumentHelpers.ExtractContentNodes(root).ToList();
        }
        var contentText = HtmlDocumentHelpers.ExtractContentText(contentNodes, true, "main", "article");
        ContentNodes = contentNodes;
        snapshot.ContentText = contentText;
        // Tokenizing normalized text lets keyword checks compare against words normalized the same
        // way as the keyword.
        snapshot.NormalizedContentWords = StringHelpers.Normalize(contentText).TokenizeWords();
        
        // Collect all creative works
        snapshot.CreativeWorks = root.ExtractAllCreativeWorks();

        snapshot.FirstValidMetaRefresh = GetFirstValidMetaRefresh(root);
    }

    /// <summary>
    /// Scans meta tags in document order and returns the first refresh whose content parses,
    /// skipping malformed ones; returns null when none qualifies.
    /// </summary>
    private static MetaRefreshDirective GetFirstValidMetaRefresh(HtmlNode root)
    {
        return root.Descendants("meta")
            .Where(IsRefreshMeta)
            .Select(GetMetaRefreshDirective)
            .FirstOrDefault(directive => directive is not null);
    }

    private static bool IsRefreshMeta(HtmlNode node)
        => node.GetAttributeValue("http-equiv", string.Empty)
            .Equals("refresh", StringComparison.OrdinalIgnoreCase);

    private static string DecodeHtmlText(string value)
        => value is null ? null : HttpUtility.HtmlDecode(value).Trim();

    /// <summary>
    /// Example: content "5; url=/next" gives delay 5, " 0.5 " gives 0.5, and "soon" fails the
    /// pattern and returns null.
    /// </summary>
    private static MetaRefreshDirective GetMetaRefreshDirective(HtmlNode node)
    {
        var content = DecodeHtmlText(node.GetAttributeValue("content", null));
        if (content is null)
        {
            return null;
        }

        var match = MetaRefreshContentRegex.Match(content);
        if (!match.Success)
        {
            return null;
        }

        // Invariant culture keeps "." as the decimal separator whatever the server culture is.
        if (!double.TryParse(match.Groups["delay"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var delay))
        {
            return null;
        }

        return new MetaRefreshDirective(node, delay);
    }

    /// <summary>
    /// Accepts a non-negative delay with an optional fraction, optionally followed by a semicolon
    /// and any target, with or without "url="; the text after the semicolon is not validated.
    /// </summary>
    private static readonly Regex MetaRefreshContentRegex = new(
        "^\\s*(?<delay>\\d+(?:\\.\\d+)?)\\s*(?:;\\s*(?:(?:url)\\s*=\\s*)?.*)?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled
    );
}

#region Page snapshot models

/// <summary>
/// Collections default to empty arrays so a partly filled snapshot never exposes null lists, while
/// the strings and FirstValidMetaRefresh default to null.
/// </summary>
public class PageDomSnapshotBase : IPageDomSnapshot
{
    public string Title { get; set; }
    public string MetaDescription { get; set; }
    public string OpenGraphTitle { get; set; }
    public string OpenGraphDescription { get; set; }
    public IReadOnlyList<string> OpenGraphImages { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> H1 { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> H2 { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> H3 { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> H4 { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> H5 { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> H6 { get; set; } = Array.Empty<string>();
    public IReadOnlyList<AssessmentImage> Images { get; set; } = Array.Empty<AssessmentImage>();
    public string ContentText { get; set; }
    public IReadOnlyList<string> NormalizedContentWords { get; set; } = Array.Empty<string>();
    public IReadOnlyList<ICreativeWork> CreativeWorks { get; set; } = Array.Empty<ICreativeWork>();
    public MetaRefreshDirective FirstValidMetaRefresh { get; set; }
}
#endregion

/// <summary>
/// Pairs the source meta node with its parsed delay, which the HTML refresh syntax expresses in
/// seconds.
/// </summary>
public sealed class MetaRefreshDirective
{
    public MetaRefreshDirective(HtmlNode node, double delay)
    {
        Node = node;
        Delay = delay;
    }

    public HtmlNode Node { get; }
    public double Delay { get; }
}
