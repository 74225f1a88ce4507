/*
 * Lists sites in a single call that takes only a cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public interface ISiteMappingFilterService
{
    Task<ListSitesResponse> ListSitesAsync(CancellationToken cancellationToken = default);
}
