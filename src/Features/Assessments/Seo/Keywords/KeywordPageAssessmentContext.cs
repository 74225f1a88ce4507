/*
 * Builds the snapshot for SEO keyword assessment from the preview HTML using only the shared
 * extraction. The assessment type is fixed to Seo, and the snapshot type adds no fields of its
 * own.
 */
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords;

public class KeywordPageAssessmentContext
    : PageAssessmentContextBase<KeywordSeoPageDomSnapshot>
{
    /// <summary>
    /// Always passes true for isPreviewHtml, so Url resolves to previewUrl and Scope to Preview.
    /// </summary>
    public KeywordPageAssessmentContext(ContentReference contentReference, string contentLanguage, string previewUrl, string publicUrl, string html) 
        : base(contentReference, contentLanguage, previewUrl, publicUrl, html, true)
    {
    }

    public override AssessmentType Type => AssessmentType.Seo;

    // Build DOM-derived data on demand (thread-safe)
    protected override KeywordSeoPageDomSnapshot BuildSnapshot()
    {
        var root = Document.DocumentNode;
        
        var seoSnapshot = new KeywordSeoPageDomSnapshot();

        ProcessCommonData(root, seoSnapshot);

        return seoSnapshot;
    }
}

public class KeywordSeoPageDomSnapshot : PageDomSnapshotBase
{
}
