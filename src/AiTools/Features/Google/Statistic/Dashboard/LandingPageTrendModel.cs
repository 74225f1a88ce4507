/*
 * Shapes the trend result as a series of date ranges, each listing landing pages with one value of
 * the chosen metric, plus period type and currency.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Collections.Generic;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class LandingPageTrendMetricsModel
{
    public decimal Value { get; set; }
    public string LandingPage { get; set; } = string.Empty;
}
public class LandingPageTrendItemModel
{
    /// <summary>
    /// default! silences the nullable warning, so a new item holds a null DateRange until one is
    /// assigned.
    /// </summary>
    public DateRange DateRange { get; set; } = default!;
    public IEnumerable<LandingPageTrendMetricsModel> LandingPages { get; set; } = Array.Empty<LandingPageTrendMetricsModel>();
}
public class LandingPageTrendModel
{
    public GscPeriodType PeriodType { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<LandingPageTrendItemModel> Trend { get; set; } = Array.Empty<LandingPageTrendItemModel>();
    public string Metric { get; set; } = "sessions";
}
