/*
 * Declares raw REST calls to Google Ads that work with System.Text.Json elements. They cover
 * keyword historical metrics from a JsonElement request, a streamed search query, and the list of
 * accessible customer ids.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

public interface IGoogleAdsRestClient
{
    Task<JsonElement> GenerateKeywordHistoricalMetricsAsync(
        GoogleAdsRequestContext context,
        string customerId,
        JsonElement request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Results come back as an IAsyncEnumerable, so callers read them with await foreach and can
    /// stop before the sequence ends.
    /// </summary>
    IAsyncEnumerable<JsonElement> SearchAsync(
        GoogleAdsRequestContext context,
        string customerId,
        string query,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<string>> ListAccessibleCustomersAsync(
        GoogleAdsRequestContext context,
        CancellationToken cancellationToken = default);
}
