/*
 * Declares the queries for issue pages per site definition and language, filtered by
 * ContentIssueType and optionally excluding resolved pages. It offers a single-page lookup, a
 * paginated list with a matching count, related-language lookups and cleanup. Having no access
 * modifier, the interface is internal to its assembly.
 */
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

interface IIssuePageRepository : IRepository<IssuePage>
{
    /// <summary>
    /// issuePageId and language are nullable. Because siteDefinitionIds is a params array, callers
    /// may list any number of ids, including none.
    /// </summary>
    Task<IssuePageProjected?> GetIssuePageAsync(Guid? issuePageId, string? language, ListInput input, ContentIssueType[] contentIssueTypes, bool excludeResolvedPage, params Guid[] siteDefinitionIds);
    Task<List<IssuePage>> GetBySiteProfileAsync(IEnumerable<Guid> siteProfileIds, ContentReference? contentReference = null, string? language = null, CancellationToken cancellationToken = default);
    Task<List<IssuePage>> GetByIdsAsync(IEnumerable<Guid> issuePageIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the same filter arguments as the CountAsync overload that accepts a ListInput. Keep
    /// the two in step so that totals match pages.
    /// </summary>
    Task<(List<IssuePageProjected> Data, PaginationData Pagination)> PaginateIssuePagesAsync(string language, ListInput listInput, ContentIssueType[] contentIssueTypes, IEnumerable<ContentReference> filteredPageReferences, bool excludeResolvedPage, params Guid[] siteDefinitionIds);
    /// <summary>
    /// Paging here uses a raw offset and limit instead of ListInput. isResolved is nullable.
    /// </summary>
    Task<List<ContentIssuePageListProjected>> ListPagesWithContentIssuesAsync(Guid siteDefinitionId, string language, ContentIssueType[] contentIssueTypes, bool? isResolved, int offset, int limit, CancellationToken cancellationToken = default);
    Task<List<RelatedIssuePageProjected>> GetRelatedLanguageIssuePagesAsync(IEnumerable<Guid> issuePageIds, ContentIssueType[] contentIssueTypes, bool excludeResolvedPage, CancellationToken cancellationToken = default);
    Task<int> CountAsync(string language, ListInput listInput, ContentIssueType[] contentIssueTypes, IEnumerable<ContentReference> filteredPageReferences, bool excludeResolvedPage, params Guid[] siteDefinitionIds);
    /// <summary>
    /// Returns an int rather than a bool like the other deletes.
    /// </summary>
    Task<int> DeleteUnusedAsync(IEnumerable<Guid> siteDefinitionIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// This count needs no ListInput or page references, only language, issue types and the
    /// resolved flag.
    /// </summary>
    Task<int> CountAsync(string language, ContentIssueType[] contentIssueTypes, bool excludeResolvedPage, params Guid[] siteDefinitionIds);
}
