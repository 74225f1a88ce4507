/*
 * Stores target keywords tied to audit pages and looks them up by keyword and audit page, or by
 * keyword, page id, language and provider name.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

interface ITargetKeywordRepository : IRepository<TargetKeyword>
{
    Task<TargetKeyword?> GetAsync(string keyword, Guid auditPageId, CancellationToken cancellationToken = default);
    Task<List<TargetKeyword>> GetManyAsync(Guid auditPageId, CancellationToken cancellationToken = default);
    Task<List<TargetKeyword>> GetManyAsync(IEnumerable<Guid> auditPageIds, CancellationToken cancellationToken = default);
    Task<List<TargetKeywordAuditPageProjected>> GetManyProjectedAsync(IEnumerable<Guid> auditPageIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// Removes all keywords of one audit page and returns an int.
    /// </summary>
    Task<int> DeleteManyAsync(Guid auditPageId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Identifies the page by content id, language and provider name instead of an audit page id.
    /// </summary>
    Task<TargetKeyword?> GetAsync(string keyword, int pageId, string language, string providerName, CancellationToken cancellationToken = default);
}
