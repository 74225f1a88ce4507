/*
 * Provides the site lists for AI Assistant screens. These are a filtered list, a full list flagged
 * with homepage-access suggestions, and the sites the current user can publish to for a site
 * profile category. None of these calls takes a cancellation token.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using EPiServer.Core;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

/// <summary>
/// GetSitesBasedOnPublishPermissionAsync returns a plain sequence of SiteDefinitionModel, while the
/// two list methods return a ListSiteDefinitionsResponse wrapper.
/// </summary>
public interface ISiteDefinitionService
{
    /// <summary>
    /// Gets all sites available to AI Assistant screens using the supplied query and selection context.
    /// </summary>
    Task<ListSiteDefinitionsResponse> GetAllAsync(GetSiteDefinitionInput input);

    /// <summary>
    /// Lists registered sites and returns whether each site should be suggested for operations that depend on homepage access.
    /// </summary>
    Task<ListSiteDefinitionsResponse> ListAllAsync(ListAllSiteDefinitionsInput input);

    /// <summary>
    /// Gets unified applications that the current user can publish to for the specified site profile category.
    /// </summary>
    Task<IEnumerable<SiteDefinitionModel>> GetSitesBasedOnPublishPermissionAsync(SiteProfileCategory category);
}
