/*
 * Fetches search analytics for one input. The caller must always pass the retry flag, which has no
 * default.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

public interface IGoogleSearchAnalyticService
{
    Task<Result<GetSearchAnalyticsModel>> GetSearchAnalyticsAsync(GetSearchAnalyticsInput input, bool retry, CancellationToken cancellationToken = default);
}
