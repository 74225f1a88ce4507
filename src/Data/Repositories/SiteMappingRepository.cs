/*
 * Looks up the site mapping row for a CMS site definition through the inherited parameterized
 * GetAsync.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class SiteMappingRepository(IDbExecutor dbExecutor)
    : Repository<SiteMapping>(dbExecutor), ISiteMappingRepository
{
    public override string TableName => "tblDorvatixAiToolsSiteMapping";

    public async Task<SiteMapping?> GetAsync(System.Guid siteDefinitionId, CancellationToken cancellationToken = default)
    {
        // The column, the placeholder and the dictionary key below all come from
        // nameof(SiteDefinitionId), so they always agree.
        var sql = $"SELECT * FROM {TableName} WHERE {nameof(SiteMapping.SiteDefinitionId)} = @{nameof(SiteMapping.SiteDefinitionId)}";
        var parameters = new Dictionary<string, object?>
        {
            { nameof(SiteMapping.SiteDefinitionId), siteDefinitionId }
        };

        return await GetAsync(sql, parameters, cancellationToken);
    }
}
