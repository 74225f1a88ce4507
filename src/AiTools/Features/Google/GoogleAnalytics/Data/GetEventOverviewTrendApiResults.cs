/*
 * Event overview trend result that holds only a sequence of trend items, which starts empty.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetEventOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<EventOverviewTrendApiItem> Items { get; set; } = System.Array.Empty<EventOverviewTrendApiItem>();
}
