/*
 * Result shape for a page's top events, with one item per event and totals for the current and an
 * optional previous period.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageTopEventsApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<PageTopEventApiItem> Items { get; set; } = System.Array.Empty<PageTopEventApiItem>();

    /// <summary>
    /// Names the metric the counts refer to, and defaults to eventCount.
    /// </summary>
    public string CountMetric { get; set; } = "eventCount";

    public long TotalCount { get; set; }

    /// <summary>
    /// Null when no previous-period total was set.
    /// </summary>
    public long? PreviousTotalCount { get; set; }
}

public record PageTopEventApiItem
{
    public string EventName { get; set; } = string.Empty;

    public int EventCount { get; set; }

    public long EventCountValue { get; set; }

    public long KeyEvents { get; set; }

    /// <summary>
    /// Null when no previous-period count was set for this event.
    /// </summary>
    public long? PreviousCount { get; set; }
}
