/*
 * Reads and deletes Google Analytics page-view rows stored per period for a site mapping. Reads
 * can be narrowed by period type and by GSC page.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

public interface IPeriodicGaPageViewsRepository : IRepository<GaPageViewsPeriodic>
{
    Task<List<GaPageViewsPeriodic>> GetManyAsync(Guid siteMappingId, DateTime startDate, DateTime endDate, GscPeriodType? periodType, Guid? gscPageId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same filters as the single-window overload, but with several DateRange windows passed at
    /// once.
    /// </summary>
    Task<List<GaPageViewsPeriodic>> GetManyAsync(Guid siteMappingId, List<DateRange> dateRanges, GscPeriodType? periodType, Guid? gscPageId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Matches the delete shape of the periodic GSC keyword repository and takes no page filter.
    /// </summary>
    Task<bool> DeleteManyAsync(Guid siteMappingId, DateTime? beforeDate, DateTime? afterDate, GscPeriodType? periodType, CancellationToken cancellationToken = default);
}
