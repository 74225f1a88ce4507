/*
 * Declares data access for content issues. It covers lists filtered by issue type, site profile,
 * site and language, or issue page; lookups of similar issues and of the same issue in another
 * language; and paginated lists with flags for empty suggestions, resolved and existing issues. It
 * also declares unresolved counts per type, per-site summaries, and projected lists for sets of
 * issue pages. It extends the generic IRepository for ContentIssue, and its one default method
 * routes scanning through the general GetManyAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IContentIssueRepository : IRepository<ContentIssue>
{
    Task<List<ContentIssue>> GetManyAsync(
        ContentIssueType[] contentIssueTypes,
        Guid? siteProfileId = null,
        bool selectEmptySuggestedText = false,
        bool excludeResolved = false);

    /// <summary>
    /// The default implementation makes a scan call the general lookup with a required site
    /// profile, leaving selectEmptySuggestedText and excludeResolved at false.
    /// </summary>
    public Task<List<ContentIssue>> GetManyForScanAsync(
        ContentIssueType[] contentIssueTypes,
        Guid siteProfileId) => GetManyAsync(contentIssueTypes, siteProfileId);

    Task<List<ContentIssue>> GetManyAsync(Guid? siteDefinitionId, string language, params ContentIssueType[] contentIssueTypes);

    /// <summary>
    /// The issue types are a params array, so callers can list them inline after the issue page id.
    /// </summary>
    Task<List<ContentIssue>> GetManyByIssuePageAsync(Guid issuePageId, params ContentIssueType[] contentIssueTypes);

    Task<ContentIssue?> FindSimilarContentIssueAsync(ContentIssue contentIssue);

    Task<(List<ContentIssue> Items, PaginationData PaginationData)> PaginateByLanguageAndSiteAsync(ListContentIssuesInput language, bool excludeEmptySuggestedText, bool includeResolved, bool includeExisting);

    Task<(List<ContentIssue> Items, PaginationData PaginationData)> PaginateByLanguageAsync(ListContentIssuesInput language, bool excludeEmptySuggestedText, bool includeResolved, bool includeExisting);

    Task<List<ContentIssue>> GetListByIdsAsync(IEnumerable<Guid> ids);

    Task<List<ContentIssueCountProjected>> CountUnresolvedIssuesAsync(ContentIssueType[] contentIssueTypes);

    Task<List<ContentIssueSummaryProjected>> GetContentIssueSummaryAsync(Guid siteDefinitionId, string language, CancellationToken cancellationToken = default);

    Task<ContentIssue?> GetRelatedLanguageContentIssueAsync(Guid contentIssueId, string targetLanguage);

    /// <summary>
    /// Returns all issues on the given pages of the given types, together with any issues
    /// for the same (PageLink, SlugType, MasterLanguage) tuples in other languages that are not
    /// themselves in the requested page set.  This lets the caller reason about whether a
    /// component is missing from the current page, or exists in a different language page.
    /// Master-language issues whose PageLink is in <paramref name="issuePageIds"/> are included
    /// first, so that a paginated consumer sees those before any related foreign-language entries.
    /// </summary>
    Task<List<ContentIssueProjected>> GetManyAndRelatedByIssuePagesAsync(IEnumerable<Guid> issuePageIds, params ContentIssueType[] contentIssueTypes);

    /// <summary>
    /// Unlike the method above, it returns no related-language rows. It takes an optional take
    /// count, a cancellation token and a nullable isResolved filter.
    /// </summary>
    Task<List<ContentIssueProjected>> GetManyByIssuePagesAsync(IEnumerable<Guid> issuePageIds, ContentIssueType[] contentIssueTypes, int? take = null, CancellationToken cancellationToken = default, bool? isResolved = null);
}
