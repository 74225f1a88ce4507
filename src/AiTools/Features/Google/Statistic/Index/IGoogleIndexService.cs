/*
 * Declares one async call that returns an index overview, with an optional cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Index;

public interface IGoogleIndexService
{
    Task<GoogleIndexOverviewResponse> OverviewAsync(GoogleIndexOverviewInput input, CancellationToken cancellationToken = default);
}
