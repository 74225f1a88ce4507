/*
 * Lists Search Console sites in one call, and the cancellation token is required.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

public interface IGoogleSiteService
{
    Task<ListGoogleSitesResponse> ListSitesAsync(CancellationToken cancellationToken);
}
