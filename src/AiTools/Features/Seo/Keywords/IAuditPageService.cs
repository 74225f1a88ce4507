/*
 * Lists audit pages filtered by target keywords. The using static import brings AuditPageModels'
 * nested input and response types into scope without qualification.
 */
using static Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords.AuditPageModels;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Seo.Keywords;

public interface IAuditPageService
{
    /// <summary>
    /// Fetches audit pages filtered by target keywords.
    /// </summary>
    Task<ListTargetKeywordAuditPagesResponse> ListTargetKeywordAuditPagesAsync(
        ListTargetKeywordAuditPagesInput input,
        CancellationToken cancellationToken = default);
}
