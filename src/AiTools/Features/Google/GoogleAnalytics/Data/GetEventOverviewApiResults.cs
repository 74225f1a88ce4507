/*
 * Event overview result holding a sequence of event items and a currency code, which starts as an
 * empty string.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetEventOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<EventOverviewApiItem> Items { get; set; } = System.Array.Empty<EventOverviewApiItem>();
}
