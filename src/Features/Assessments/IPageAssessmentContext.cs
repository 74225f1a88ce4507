/*
 * Page-level assessment context exposing the preview and public URLs, the raw HTML, and its parsed
 * HtmlAgilityPack document. It also exposes values extracted from the page: title, meta
 * description, Open Graph data, headings H1 to H5, content text, normalized words, images and the
 * first valid meta refresh. The CMS content and whether the HTML is the preview version are
 * included too.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

using EPiServer.Core;

public interface IPageAssessmentContext : IAssessmentContext
{
    string ContentLanguage { get; }
    string PreviewUrl { get; }
    string PublicUrl { get; }
    string Html { get; }
    HtmlAgilityPack.HtmlDocument Document { get; }
    string Title { get; }
    string MetaDescription { get; }
    string OpenGraphTitle { get; }
    string OpenGraphDescription { get; }
    IReadOnlyList<string> OpenGraphImages { get; }
    IReadOnlyList<string> H1 { get; }
    IReadOnlyList<string> H2 { get; }
    IReadOnlyList<string> H3 { get; }
    IReadOnlyList<string> H4 { get; }
    IReadOnlyList<string> H5 { get; }
    string ContentText { get; }
    IReadOnlyList<string> NormalizedContentWords { get; }
    IReadOnlyList<AssessmentImage> Images { get; }
    IContent Content { get; }
    bool IsPreviewHtml { get; }
    MetaRefreshDirective FirstValidMetaRefresh { get; }
}
