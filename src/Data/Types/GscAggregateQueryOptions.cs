using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

/// <summary>
/// Options for aggregate GSC page queries.  All fields are optional.
/// If only <see cref="CurrentRange"/> is supplied, <see cref="PreviousRange"/> is
/// derived automatically by computing the same-length window immediately before
/// <c>CurrentRange.StartDate</c>.  Supply both ranges explicitly when you need full
/// control over the comparison window.
/// </summary>
public sealed class GscAggregateQueryOptions
{
    /// <summary>
    /// The current period to query.
    /// </summary>
    public DateRange? CurrentRange { get; init; }

    /// <summary>
    /// The previous period to use for comparison (e.g. previous 7 days).
    /// </summary>
    public DateRange? PreviousRange { get; init; }

    /// <summary>
    /// Filter by page URL/path.
    /// If set, only rows with page URL containing this value are included.
    /// </summary>
    public string? PageUrlContains { get; init; }

    /// <summary>
    /// Include rows where total clicks are higher than this value.
    /// </summary>
    public int? MinimumClicks { get; init; }

    /// <summary>
    /// Include rows where total clicks are lower than this value.
    /// </summary>
    public int? MaximumClicks { get; init; }

    /// <summary>
    /// Include rows where total impressions are higher than or equal to this value.
    /// </summary>
    public int? MinimumImpressions { get; init; }

    /// <summary>
    /// Include rows where total impressions are lower than or equal to this value.
    /// </summary>
    public int? MaximumImpressions { get; init; }

    /// <summary>
    /// Include only rows where total clicks are exactly this value.
    /// </summary>
    public int? ClicksEqual { get; init; }

    /// <summary>
    /// Include rows where average CTR is higher than or equal to this value.
    /// Value should be between 0 and 1, example: 0.05 = 5%.
    /// </summary>
    public decimal? MinimumCtr { get; init; }

    /// <summary>
    /// Include rows where average CTR is lower than or equal to this value.
    /// Value should be between 0 and 1, example: 0.05 = 5%.
    /// </summary>
    public decimal? MaximumCtr { get; init; }

    /// <summary>
    /// If true, compares the raw page URI instead of normalized page path.
    /// Example:
    /// Path comparison: /my-page
    /// Uri comparison: https://example.com/my-page
    /// </summary>
    public bool LiteralSearch { get; init; }

    /// <summary>
    /// If false, disables automatic fetching of previous range data for comparisons.  Saves an API call for every aggregate input with a concrete range, and means that <see cref="PageMetrics.ClicksTrend"/>, <see cref="PageMetrics.ImpressionsTrend"/>, and <see cref="PageMetrics.CtrTrend"/> will be null for all pages.
    /// </summary>
    public bool CompareToPrevious { get; init; } = true;
}
