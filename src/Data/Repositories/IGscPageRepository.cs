/*
 * Stores and looks up GSC pages, either by site mapping or by url.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IGscPageRepository : IRepository<GscPage>
{
    Task<List<GscPage>> GetManyAsync(Guid siteMappingId, CancellationToken cancellationToken = default);
    Task<GscPage?> GetAsync(string url, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a set of urls for one site mapping and accepts no cancellation token.
    /// </summary>
    Task SyncAsync(Guid siteMappingId, HashSet<string> urls);
}
