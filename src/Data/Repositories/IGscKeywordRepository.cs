/*
 * Public repository for search console keywords per site mapping, read by mapping and synced from
 * a set of keyword strings.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IGscKeywordRepository : IRepository<GscKeyword>
{
    Task<List<GscKeyword>> GetManyAsync(Guid siteMappingId, CancellationToken cancellationToken = default);

    Task SyncAsync(Guid siteMappingId, HashSet<string> keywords);
}
