/*
 * Returns an access token for a client email as a ValueTask. Callers should await that ValueTask
 * only once.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

public interface IGoogleAdsAccessTokenProvider
{
    ValueTask<string> GetAccessTokenAsync(
        string clientEmail,
        CancellationToken cancellationToken = default);
}
