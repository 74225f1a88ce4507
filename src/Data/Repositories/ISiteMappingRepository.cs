/*
 * Finds the SiteMapping that belongs to a CMS site definition id. It returns null when there is
 * none.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

interface ISiteMappingRepository : IRepository<SiteMapping>
{
    Task<SiteMapping?> GetAsync(Guid siteDefinitionId, CancellationToken cancellationToken = default);
}
