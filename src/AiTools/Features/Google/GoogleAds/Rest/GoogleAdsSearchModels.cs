/*
 * Shapes the JSON of Google Ads search requests and replies and of keyword historical-metric
 * replies. Defaults keep absent lists empty and absent enum strings as UNKNOWN, so readers need no
 * null checks on them.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

internal sealed record GoogleAdsSearchRequest(string Query, string? PageToken);

internal sealed class GoogleAdsSearchResponse
{
    /// <summary>
    /// Rows stay raw JSON elements, so each query can read its own fields from them.
    /// </summary>
    public JsonElement[] Results { get; init; } = [];
    public string? NextPageToken { get; init; }
}

internal sealed class GoogleAdsHistoricalResponse
{
    public List<GoogleAdsHistoricalResult> Results { get; init; } = [];
}

internal sealed class GoogleAdsHistoricalResult
{
    public string Text { get; init; } = "";
    public GoogleAdsHistoricalMetrics? KeywordMetrics { get; init; }
    public List<string> CloseVariants { get; init; } = [];
}

internal sealed class GoogleAdsHistoricalMetrics
{
    public long? AvgMonthlySearches { get; init; }
    public List<GoogleAdsMonthlyVolumeData> MonthlySearchVolumes { get; init; } = [];
    public string Competition { get; init; } = "UNKNOWN";
    public long? CompetitionIndex { get; init; }
    /// <summary>
    /// Bid and CPC amounts are in micros and stay null when the reply omits them, which keeps a
    /// missing value distinct from zero.
    /// </summary>
    public long? LowTopOfPageBidMicros { get; init; }
    public long? HighTopOfPageBidMicros { get; init; }
    public long? AverageCpcMicros { get; init; }
}

internal sealed class GoogleAdsMonthlyVolumeData
{
    public string Month { get; init; } = "UNKNOWN";
    public long Year { get; init; }
    public long MonthlySearches { get; init; }
}
