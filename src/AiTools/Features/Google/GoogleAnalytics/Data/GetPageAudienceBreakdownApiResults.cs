/*
 * Holds page audience breakdown results, with one row per breakdown value in Items and the overall
 * figures in Totals.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageAudienceBreakdownApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<PageAudienceBreakdownApiItem> Items { get; set; } = [];
    /// <summary>
    /// Totals reuses the overview metric row type and, like Items, starts empty rather than null.
    /// </summary>
    public IEnumerable<PageAudienceMetricsApiItem> Totals { get; set; } = [];
}
