/*
 * Manages links between CMS sites and external accounts. It lists all mappings, updates the Search
 * Console, Analytics or Ads link through a separate input type for each, and disconnects one
 * service from a site by definition id and ServiceType.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public interface ISiteMappingService
{
    Task<ListSiteMappingsResponse> ListSiteMappingsAsync(CancellationToken cancellationToken = default);
    Task<UpdateSiteMappingResponse> UpdateGscMappingAsync(UpdateGscMappingInput input, CancellationToken cancellationToken = default);
    Task<UpdateSiteMappingResponse> UpdateGaMappingAsync(UpdateGaMappingInput input, CancellationToken cancellationToken = default);
    Task<UpdateSiteMappingResponse> UpdateGoogleAdsMappingAsync(UpdateGoogleAdsMappingInput input, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes ServiceType rather than GoogleServiceType, so GoogleAds can be named here.
    /// </summary>
    Task<DisconnectSiteMappingResponse> DisconnectAsync(Guid siteDefinitionId, ServiceType type, CancellationToken cancellationToken = default);
}
