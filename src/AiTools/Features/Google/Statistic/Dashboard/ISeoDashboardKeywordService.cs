/*
 * Declares two async keyword queries, one for positions and one for top trending keywords, each
 * with its own input type and an optional cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ISeoDashboardKeywordService
{
    Task<GetKeywordPositionsResponse> GetKeywordPositionsAsync(
        GetKeywordPositionsInput input,
        CancellationToken cancellationToken = default);

    Task<GetTrendingKeywordsResponse> GetTopTrendingKeywordsAsync(
        GetTrendingKeywordsInput input,
        CancellationToken cancellationToken = default);
}
