/*
 * Mutable holder for values extracted from a page's DOM, where every property is settable.
 * Compared with IPageAssessmentContext, it adds H6 headings and schema CreativeWorks. It has no
 * URLs, raw HTML or CMS content.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

using Dorvatix.CMS.AiAssistant.Schemas;

public interface IPageDomSnapshot
{
    string Title { get; set; }
    string MetaDescription { get; set; }
    string OpenGraphTitle { get; set; }
    string OpenGraphDescription { get; set; }
    IReadOnlyList<string> OpenGraphImages { get; set; }
    IReadOnlyList<string> H1 { get; set; }
    IReadOnlyList<string> H2 { get; set; }
    IReadOnlyList<string> H3 { get; set; }
    IReadOnlyList<string> H4 { get; set; }
    IReadOnlyList<string> H5 { get; set; }
    IReadOnlyList<string> H6 { get; set; }
    IReadOnlyList<AssessmentImage> Images { get; set; }
    string ContentText { get; set; }
    IReadOnlyList<string> NormalizedContentWords { get; set; }
    IReadOnlyList<ICreativeWork> CreativeWorks { get; set; }
    MetaRefreshDirective FirstValidMetaRefresh { get; set; }
}
