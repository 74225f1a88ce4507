/*
 * Internal repository for generated keywords, read by audit page id or by page id, language and
 * provider name.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal interface IGeneratedKeywordRepository : IRepository<GeneratedKeyword>
{
    /// <summary>
    /// Placement and role are optional filters on each read and on the delete.
    /// </summary>
    Task<List<GeneratedKeyword>> GetManyAsync(
        Guid auditPageId,
        KeywordPlacement? keywordPlacement = null,
        KeywordRole? keywordRole = null,
        CancellationToken cancellationToken = default);

    Task<List<GeneratedKeyword>> GetManyAsync(
        int pageId,
        string language,
        string providerName,
        KeywordPlacement? keywordPlacement = null,
        KeywordRole? keywordRole = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an int count, while the GA page views DeleteManyAsync returns a bool.
    /// </summary>
    Task<int> DeleteManyAsync(
        Guid auditPageId,
        KeywordPlacement? keywordPlacement = null,
        KeywordRole? keywordRole = null,
        CancellationToken cancellationToken = default);
}
