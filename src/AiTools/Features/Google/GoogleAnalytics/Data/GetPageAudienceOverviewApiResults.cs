/*
 * Holds page audience overview results as metric rows; Items starts empty, so an unfilled result
 * enumerates nothing.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageAudienceOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<PageAudienceMetricsApiItem> Items { get; set; } = [];
}
