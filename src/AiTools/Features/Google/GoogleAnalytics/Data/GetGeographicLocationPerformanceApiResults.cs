/*
 * Holds per-location traffic performance: a row count, total sessions, and one item per location.
 * Each item carries the metrics of TrafficPerformanceMetricsApiModel.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicLocationPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public int RowCount { get; set; }

    public int TotalSessions { get; set; }

    public IEnumerable<GeographicLocationPerformanceApiItem> Items { get; set; } = [];
}
