/*
 * Keeps per-version target keyword records. They are keyed either by keyword id and version id, or
 * by page id, version, language and provider name.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

interface ITargetKeywordVersionRepository : IRepository<TargetKeywordVersion>
{
    Task<List<TargetKeywordVersionProjected>> GetManyAsync(int pageId, int versionId, string language, string providerName, CancellationToken cancellationToken = default);
    Task<TargetKeywordVersion?> GetAsync(Guid keywordId, int versionId, CancellationToken cancellationToken = default);
    Task<TargetKeywordVersionProjected?> GetProjectedAsync(Guid keywordId, int versionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only the keyword id, with no version id, and returns an int.
    /// </summary>
    Task<int> DeleteAsync(Guid keywordId, CancellationToken cancellationToken = default);
    Task ResetScoresAsync(Guid targetKeywordId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a bool instead of throwing to report whether cloning took place.
    /// </summary>
    Task<bool> TryCloneKeywordVersionsFromLastVersionAsync(int pageId, int versionId, string language, string providerName, CancellationToken cancellationToken = default);
}
