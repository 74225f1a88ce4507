/*
 * Reads and deletes sync checkpoints for a site mapping by date window, optional ServiceType and
 * an array of period types.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

interface ISyncCheckpointRepository : IRepository<SyncCheckpoint>
{
    Task<List<SyncCheckpoint>> GetManyAsync(Guid siteMappingId, DateTime startDate, DateTime endDate, ServiceType? serviceType, GscPeriodType[] periodTypes, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both date bounds are nullable. The result is a bool.
    /// </summary>
    Task<bool> DeleteManyAsync(Guid siteMappingId, DateTime? beforeDate, DateTime? afterDate, ServiceType? serviceType, GscPeriodType[] periodTypes, CancellationToken cancellationToken = default);
}
