/*
 * Holds one page's HTML with the extra facts general SEO checks need: status code, redirect chain,
 * sitemap URLs and canonical link. It also builds the DOM snapshot, including extracted content
 * links, that ContentAssessmentLinks exposes.
 */
using System.Collections.Generic;
using System.Net;
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;

public sealed class GeneralPageSeoAssessmentContext : PageAssessmentContextBase<PageDomSnapshot>
{
    public List<string>? RedirectChains;

    public HttpStatusCode StatusCode;

    public GeneralPageSeoAssessmentContext(ContentReference contentReference, string contentLanguage, string previewUrl,
        string publicUrl, HttpStatusCode statusCode, string html, bool isPreviewHtml, List<string>? pageUrlsInSitemaps = null, List<string>? redirectChains = null)
        : base(contentReference, contentLanguage, previewUrl, publicUrl, html, isPreviewHtml)
    {
        RedirectChains = redirectChains;
        StatusCode = statusCode;
        // Never left null, so checks can search the sitemap list without a null test.
        PageUrlsInSitemaps = pageUrlsInSitemaps ?? new List<string>();
    }

    public AssessmentLinks ContentAssessmentLinks => Snapshot.ContentAssessmentLinks;
    public override AssessmentType Type => AssessmentType.Seo;
    public List<string> PageUrlsInSitemaps { get; set; }
    public CanonicalLinkInfo? CanonicalLinkInfo { get; set; }

    /// <summary>
    /// Parses a copy of the document's outer HTML, so snapshot processing cannot change Document;
    /// if the copy cannot be made, an empty snapshot is returned.
    /// </summary>
    protected override PageDomSnapshot BuildSnapshot()
    {
        var clone = HtmlNode.CreateNode(Document.DocumentNode.OuterHtml);

        if (clone is null)
        {
            return new PageDomSnapshot();
        }

        var domSnapshot = new PageDomSnapshot();

        ProcessCommonData(clone, domSnapshot);
        domSnapshot.ContentAssessmentLinks = AssessmentLinkExtractor.Extract(ContentNodes, Url);

        return domSnapshot;
    }
}
