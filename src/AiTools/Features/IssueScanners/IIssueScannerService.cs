/*
 * Contract for scanning sites for issues. A scan can start from a Site object with categories or
 * from API input, and per-site scan statuses can be read.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public interface IIssueScannerService
{
    Task ScanSiteAsync(Site site, params SiteProfileCategory[] categories);

    /// <summary>
    /// The default body drops the token and forwards to the params overload. Cancellation only
    /// takes effect where an implementer overrides this method.
    /// </summary>
    Task ScanSiteAsync(Site site, SiteProfileCategory[] categories, CancellationToken cancellationToken)
    {
        return ScanSiteAsync(site, categories);
    }

    Task<ScanIssuesResponse> ScanSiteAsync(ScanSiteInput input);

    GetSiteScannerStatusesResponse GetSiteScannerStatuses(GetSiteScannerStatusesRequest request);
}
