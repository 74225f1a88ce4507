/*
 * Manages the links between issue pages and content issues. It projects links filtered by issue
 * type and an optional site profile, deletes them by site profile or by issue page, and sets their
 * resolved state.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IIssuePageContentIssueRepository : IRepository<IssuePageContentIssue>
{
    Task<List<IssuePageContentIssueProjected>> ProjectManyAsync(ContentIssueType[] contentIssueTypes, Guid? siteProfileId = null, CancellationToken cancellationToken = default);
    Task DeleteManyAsync(IEnumerable<Guid> siteProfileIds, CancellationToken cancellationToken = default);
    Task DeleteByIssuePageIdsAsync(IEnumerable<Guid> issuePageIds, CancellationToken cancellationToken = default);
    Task UpdateByContentIssueId(Guid contentIssueId, bool isResolved, CancellationToken cancellationToken = default);
    /// <summary>
    /// Selects rows by target content id, property name and language rather than by row id, and
    /// sets isResolved on all of them.
    /// </summary>
    Task UpdateSameTargetsAsync(int targetContentId, string targetPropertyName, string language, bool isResolved, CancellationToken cancellationToken = default);
}
