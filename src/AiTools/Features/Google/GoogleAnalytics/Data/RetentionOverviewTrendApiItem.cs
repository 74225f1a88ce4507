/*
 * Retention metrics row tied to one reporting period, returned in trend results.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RetentionOverviewTrendApiItem : RetentionOverviewMetricsApiItem
{
    public Shared.DateRange DateRange { get; set; }

    /// <summary>
    /// Obsolete, so using Date draws a compiler warning; the period lives in DateRange.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
