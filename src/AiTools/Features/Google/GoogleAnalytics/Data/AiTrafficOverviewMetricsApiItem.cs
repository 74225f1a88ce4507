/*
 * Adds a date range label to the inherited traffic overview metrics model.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record AiTrafficOverviewMetricsApiItem : TrafficOverviewMetricsApiModel
{
    public string DateRangeName { get; set; } = String.Empty;
}
