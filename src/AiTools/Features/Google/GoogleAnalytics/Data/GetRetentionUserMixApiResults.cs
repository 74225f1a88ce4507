/*
 * Two result records with the same shape, both listing user-mix rows; only the type tells trend
 * results from overview results.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionUserMixTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<RetentionUserMixApiItem> Items { get; set; } = [];
}

public record GetRetentionUserMixOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<RetentionUserMixApiItem> Items { get; set; } = [];
}
