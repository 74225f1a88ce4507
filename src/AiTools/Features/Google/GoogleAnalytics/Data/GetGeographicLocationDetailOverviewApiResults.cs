/*
 * Gives the detail overview for one location. Items hold overview metrics per named date range,
 * and Trend holds the same metrics per DateRange. Both start empty.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicLocationDetailOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<GeographicLocationDetailOverviewApiItem> Items { get; set; } = [];

    public IEnumerable<GeographicLocationDetailOverviewTrendApiItem> Trend { get; set; } = [];
}
