/*
 * Reads audit page version rows by audit page id and version id, either as the full entity or as a
 * projection joined with the audit page table. Both lookups go through the base ProjectOneAsync
 * and can return null when nothing matches. The ids are bound as named parameters rather than
 * spliced into the SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class AuditPageVersionRepository : Repository<AuditPageVersion>, IAuditPageVersionRepository
{
    public AuditPageVersionRepository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }

    public override string TableName => "tblDorvatixAiAuditPageVersion";

    /// <summary>
    /// Matches on both keys together, so a version id alone is not enough to find a row.
    /// </summary>
    public async Task<AuditPageVersion?> GetAsync(Guid auditPageId, int versionId, CancellationToken cancellationToken = default)
    {
        var query = new StringBuilder("SELECT TOP 1 * FROM " + TableName + " ");
        query.AppendLine("WHERE AuditPageId = @AuditPageId ");
        query.AppendLine("AND VersionId = @VersionId ");

        var parameters = new Dictionary<string, object?> { ["AuditPageId"] = auditPageId, ["VersionId"] = versionId };
        return await ProjectOneAsync<AuditPageVersion>(query.ToString(), parameters, cancellationToken);
    }

    /// <summary>
    /// The selected column names and aliases must match the AuditPageVersionProjected property
    /// names, since the single row is read into that type.
    /// </summary>
    public async Task<AuditPageVersionProjected?> GetProjectedAsync(Guid auditPageId, int versionId, CancellationToken cancellationToken = default)
    {
        var query = new StringBuilder("SELECT TOP 1 pv.AuditPageId, ");
        query.AppendLine("pv.Id as AuditPageVersionId, ");
        query.AppendLine("pv.VersionId, ");
        query.AppendLine("pv.SeoScore ");
        query.AppendLine("FROM tblDorvatixAiAuditPage p ");
        query.AppendLine($"JOIN {TableName} pv ");
        query.AppendLine("ON p.Id = pv.AuditPageId ");
        query.AppendLine("WHERE AuditPageId = @AuditPageId ");
        query.AppendLine("AND VersionId = @VersionId ");

        var parameters = new Dictionary<string, object?> { ["AuditPageId"] = auditPageId, ["VersionId"] = versionId };
        return await ProjectOneAsync<AuditPageVersionProjected>(query.ToString(), parameters, cancellationToken);
    }
}
