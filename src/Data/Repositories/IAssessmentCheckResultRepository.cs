/*
 * Declares data access for check results. On top of the generic IRepository operations, it adds
 * lookups and deletions by page, by site profile and by assessment type, plus read-only aggregate
 * queries that return the projected shapes. Two delete methods take an optional DbTransaction,
 * null by default, so they can join a transaction the caller already holds. The paginated queries
 * return a slice of rows together with PaginationData and can be narrowed by checker, severity,
 * assessment type and a list of content references.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using EPiServer.Core;
namespace Dorvatix.CMS.AiAssistant.Data.Repositories;
internal interface IAssessmentCheckResultRepository : IRepository<AssessmentCheckResult>
{
    Task<List<AssessmentCheckResult>> GetByIssuePageIdsAsync(IEnumerable<Guid> issuePageIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes only the results of the given type for the given pages.
    /// </summary>
    Task DeleteByIssuePageIdsAsync(IEnumerable<Guid> issuePageIds, AssessmentType assessmentType, DbTransaction transaction = null, CancellationToken cancellationToken = default);
    Task DeleteSiteResultsAsync(Guid siteProfileId, AssessmentType assessmentType, DbTransaction transaction = null, CancellationToken cancellationToken = default);
    Task<List<AssessmentCheckResult>> GetSiteResultsAsync(Guid siteProfileId, IEnumerable<AssessmentType> assessmentTypes, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other per-site queries, this one accepts a null site definition, and it takes
    /// several assessment types at once.
    /// </summary>
    Task<List<AssessmentScoreProjected>> GetSiteScoresAsync(Guid? siteDefinitionId, string language, IEnumerable<AssessmentType> assessmentTypes, CancellationToken cancellationToken = default);
    Task<List<AssessmentIssueCountProjected>> GetIssueCountsAsync(Guid siteDefinitionId, string language, AssessmentType assessmentType, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a set of checker ids and an optional severity; each returned row gives one checker's
    /// pass, warning and error page counts.
    /// </summary>
    Task<List<AssessmentCheckerCountProjected>> GetCheckerCountsAsync(
        IEnumerable<Guid> issueCheckerIds,
        Guid? siteDefinitionId,
        string language,
        AssessmentSeverity? severity,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns one slice of rows plus PaginationData. sortBy names the sort key as a string,
    /// sortDesc sets the direction, and page with itemsPerPage selects the slice.
    /// </summary>
    Task<(List<IssueCheckerAffectedAssessmentPageProjected> Items, PaginationData Pagination)> PaginateIssueCheckerAffectedPagesAsync(
        Guid siteDefinitionId,
        string language,
        Guid issueCheckerId,
        AssessmentSeverity? severity,
        IEnumerable<ContentReference> filteredPageReferences,
        string sortBy,
        bool sortDesc,
        int page,
        int itemsPerPage,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// The caller supplies the checker ids treated as critical, so the repository does not decide
    /// which checkers count toward CriticalPages.
    /// </summary>
    Task<AssessmentPageSummaryProjected> GetPageSummaryAsync(
        Guid siteDefinitionId,
        string language,
        AssessmentType assessmentType,
        IEnumerable<Guid> criticalIssueCheckerIds,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Same paging and sorting as the checker-scoped list, but not tied to one checker, and the
    /// assessment type is optional.
    /// </summary>
    Task<(List<AffectedAssessmentPageProjected> Items, PaginationData Pagination)> PaginateAffectedPagesAsync(
        Guid siteDefinitionId,
        string language,
        AssessmentType? assessmentType,
        IEnumerable<ContentReference> filteredPageReferences,
        string sortBy,
        bool sortDesc,
        int page,
        int itemsPerPage,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Bulk delete across several site profiles, with no assessment type filter and no transaction
    /// parameter.
    /// </summary>
    Task DeleteManyBySiteProfileIdsAsync(IEnumerable<Guid> siteProfileIds, CancellationToken cancellationToken = default);
}
