/*
 * Supplies general SEO rules with a page snapshot built from the preview HTML. The snapshot
 * extends the common data with links that are extracted from the content nodes and resolved
 * against the preview URL.
 */
using EPiServer.Core;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General;

public sealed class GeneralSeoPageAssessmentContext : PageAssessmentContextBase<GeneralSeoPageDomSnapshot>
{
    public GeneralSeoPageAssessmentContext(
        ContentReference contentReference,
        string contentLanguage,
        string? previewUrl,
        string? publicUrl,
        string previewHtml) : base(contentReference, contentLanguage, previewUrl, publicUrl, previewHtml)
    {
    }
    
    /// <summary>
    /// Reads the links from the snapshot, so its value is whatever BuildSnapshot stored.
    /// </summary>
    public AssessmentLinks ContentAssessmentLinks => Snapshot.ContentAssessmentLinks;

    protected override GeneralSeoPageDomSnapshot BuildSnapshot()
    {
        var documentNode = Document.DocumentNode;
        
        var snapshot = new GeneralSeoPageDomSnapshot();
        // The common fields are filled by the base before the general-specific links are added.
        ProcessCommonData(documentNode, snapshot);

        // Relative links can only be resolved when PreviewUrl is available, because it is the base
        // passed to the extractor.
        snapshot.ContentAssessmentLinks = AssessmentLinkExtractor.Extract(ContentNodes, PreviewUrl);

        return snapshot;
    }
}

public class GeneralSeoPageDomSnapshot : PageDomSnapshotBase
{
    public AssessmentLinks ContentAssessmentLinks { get; set; }
}
