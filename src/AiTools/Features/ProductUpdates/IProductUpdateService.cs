/*
 * Pages through releases with a cursor and an optional limit, and fetches one release's detail by
 * its version string. Both results come wrapped in ProductUpdateResult.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ProductUpdates;

public interface IProductUpdateService
{
    Task<ProductUpdateResult<ReleaseUpdatesModel>> ListReleasesAsync(string cursor, int? limit, CancellationToken cancellationToken = default);

    Task<ProductUpdateResult<ReleaseUpdateDetailModel>> GetReleaseAsync(string version, CancellationToken cancellationToken = default);
}
