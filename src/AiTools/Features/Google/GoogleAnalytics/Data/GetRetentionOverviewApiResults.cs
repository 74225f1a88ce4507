/*
 * Overview result that adds a currency code and a list of overview rows to the shared result
 * record.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    /// <summary>
    /// Starts empty, so callers can enumerate it without a null check.
    /// </summary>
    public IEnumerable<RetentionOverviewApiItem> Items { get; set; } = [];
}
