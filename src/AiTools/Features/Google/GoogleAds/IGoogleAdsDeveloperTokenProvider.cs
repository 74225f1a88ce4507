/*
 * Supplies the Google Ads developer token asynchronously, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

public interface IGoogleAdsDeveloperTokenProvider
{
    Task<string> GetAsync(CancellationToken cancellationToken = default);
}
