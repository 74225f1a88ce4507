/*
 * Shapes the overview result as current and previous metric totals plus a trend series, with a
 * currency code alongside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class LandingPageOverviewMetricsModel : TrafficOverviewMetricsModel
{
}
public class LandingPageOverviewModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    public LandingPageOverviewMetricsModel Current { get; set; } = new();
    public LandingPageOverviewMetricsModel Previous { get; set; } = new();
    public IEnumerable<LandingPageOverviewTrendItemModel> Trend { get; set; } = Array.Empty<LandingPageOverviewTrendItemModel>();
}
public class LandingPageOverviewTrendItemModel : LandingPageOverviewMetricsModel
{
    /// <summary>
    /// DateRange replaces the obsolete Date. Because it is nullable, it stays null when unset,
    /// whereas Date falls back to DateTime.MinValue.
    /// </summary>
    public DateRange? DateRange { get; set; }
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
