/*
 * Declares the projections and reads for site profiles by site definition, language and
 * SiteProfileCategory. It also covers assessment views and updates for the main language and issue
 * page totals. Some members take no cancellation token.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

interface ISiteProfileRepository : IRepository<SiteProfile>
{
    Task<List<SiteProfileProjected>> ProjectAllAsync(bool excludeEmptySiteProfiles = false);
    /// <summary>
    /// excludeEmptySiteProfiles defaults to true on this multi-site overload but to false on the
    /// single-site overload below it. Callers relying on the default get different filtering.
    /// </summary>
    Task<List<SiteProfileProjected>> ProjectManyAsync(IEnumerable<Guid> siteDefinitionIds, SiteProfileCategory category, IEnumerable<string> languages, bool excludeEmptySiteProfiles = true);
    Task<List<SiteProfileProjected>> ProjectManyAsync(Guid siteDefinitionId, SiteProfileCategory category, IEnumerable<string> languages, bool excludeEmptySiteProfiles = false);
    Task<List<SiteProfileProjected>> ProjectAssessmentProfilesAsync(IEnumerable<Guid> siteDefinitionIds, IEnumerable<string> languages, CancellationToken cancellationToken = default);
    Task<List<AssessmentSiteProjected>> ProjectAssessmentSitesAsync(IEnumerable<Guid> siteDefinitionIds, IEnumerable<string> languages, CancellationToken cancellationToken = default);
    /// <summary>
    /// Expects at most one profile per site, language and category, and returns null when none is
    /// found.
    /// </summary>
    Task<SiteProfileProjected?> ProjectOneAsync(Guid siteDefinitionId, string language, SiteProfileCategory category);
    Task<SiteProfileProjected?> ProjectByIdAsync(Guid id);
    Task<List<SiteProfile>> GetManyBySiteDefinitionIdAsync(Guid siteDefinitionId);
    Task<List<SiteProfile>> GetManyAsync(Guid siteDefinitionId, SiteProfileCategory[] category, CancellationToken cancellationToken = default);
    /// <summary>
    /// siteDefinitionId is nullable here, unlike in the other GetManyAsync overload.
    /// </summary>
    Task<List<SiteProfile>> GetManyAsync(Guid? siteDefinitionId, IEnumerable<string> language, SiteProfileCategory[] categories, CancellationToken cancellationToken = default);
    Task<SiteProfile?> GetLastScannedSiteProfile(Guid? siteDefinitionId, SiteProfileCategory category);
    /// <summary>
    /// Works on a whole site definition and category, not on a single profile id.
    /// </summary>
    Task UpdateMainLanguage(Guid siteDefinitionId, string language, SiteProfileCategory category, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only the profile id, so the total comes from data already stored.
    /// </summary>
    Task UpdateTotalIssuePages(Guid siteProfileId);
}
