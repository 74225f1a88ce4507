/*
 * Internal repository for audit pages.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal interface IAuditPageRepository : IRepository<AuditPage>
{
    /// <summary>
    /// Finds a single audit page by page id, language and provider name.
    /// </summary>
    Task<AuditPage> GetAsync(int pageId, string language, string providerName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pages the target keyword audits for a language, limited to the given content references.
    /// </summary>
    Task<(List<AuditPageProjected> Entities, Models.Responses.PaginationData Pagination)> PaginateTargetKeywordAuditPagesAsync(
        string language,
        ListInput listInput,
        IEnumerable<ContentReference> filteredPageReferences,
        CancellationToken cancellationToken = default);
}
