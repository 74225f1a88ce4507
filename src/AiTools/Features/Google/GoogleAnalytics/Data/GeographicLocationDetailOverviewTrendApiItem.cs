/*
 * A trend point of overview metrics, keyed by DateRange. The Date property is marked obsolete in
 * favour of DateRange.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GeographicLocationDetailOverviewTrendApiItem : TrafficOverviewMetricsApiModel
{
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
