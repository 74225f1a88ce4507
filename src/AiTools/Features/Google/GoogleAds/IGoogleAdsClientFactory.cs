/*
 * Creates a GoogleAdsClient from a service account client email. loginCustomerId is optional and
 * defaults to null.
 */
using Google.Ads.GoogleAds.Lib;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

public interface IGoogleAdsClientFactory
{
    Task<GoogleAdsClient> CreateFromServiceAccountAsync(
        string clientEmail,
        string loginCustomerId = null,
        CancellationToken cancellationToken = default);
}
