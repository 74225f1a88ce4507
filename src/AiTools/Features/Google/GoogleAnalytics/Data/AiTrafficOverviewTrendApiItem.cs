/*
 * One trend point: the labelled overview metrics plus the date range they cover.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record AiTrafficOverviewTrendApiItem : AiTrafficOverviewMetricsApiItem
{
    public DateRange DateRange { get; set; }

    /// <summary>
    /// Code that reads or sets Date still compiles but gets an obsolete warning.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
