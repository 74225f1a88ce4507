/*
 * Internal repository for audit page versions, found by parent audit page id and version number,
 * as an entity or projected.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal interface IAuditPageVersionRepository : IRepository<AuditPageVersion>
{
    Task<AuditPageVersion> GetAsync(Guid auditPageId, int versionId, CancellationToken cancellationToken = default);

    Task<AuditPageVersionProjected> GetProjectedAsync(Guid auditPageId, int versionId, CancellationToken cancellationToken = default);
}
