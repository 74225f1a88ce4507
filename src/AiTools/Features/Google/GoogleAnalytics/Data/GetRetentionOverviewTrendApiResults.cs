/*
 * Trend result holding period-tied overview rows; Items starts as an empty sequence rather than
 * null.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<RetentionOverviewTrendApiItem> Items { get; set; } = [];
}
