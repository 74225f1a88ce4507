/*
 * Public repository for GA page view rows per site mapping.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IGaPageViewsRepository : IRepository<GaPageViews>
{
    /// <summary>
    /// Reads by a date range or a list of dates, optionally narrowed to one gscPageId.
    /// </summary>
    Task<List<GaPageViews>> GetManyAsync(
        Guid siteMappingId,
        DateTime fromDate,
        DateTime toDate,
        Guid? gscPageId = null,
        CancellationToken cancellationToken = default);

    Task<List<GaPageViews>> GetManyAsync(
        Guid siteMappingId,
        List<DateTime> dates,
        Guid? gscPageId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes with nullable before and after dates and returns a bool.
    /// </summary>
    Task<bool> DeleteManyAsync(
        Guid siteMappingId,
        DateTime? beforeDate,
        DateTime? afterDate,
        CancellationToken cancellationToken = default);
}
