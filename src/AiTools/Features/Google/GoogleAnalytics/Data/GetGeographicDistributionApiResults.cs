/*
 * Reports one metric broken down by location at a given level, with a grand total and one value
 * per location. The strings and Items start empty rather than null.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicDistributionApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public string Level { get; set; } = string.Empty;

    public string Metric { get; set; } = string.Empty;

    public decimal Total { get; set; }

    public IEnumerable<GeographicDistributionApiItem> Items { get; set; } = [];
}
