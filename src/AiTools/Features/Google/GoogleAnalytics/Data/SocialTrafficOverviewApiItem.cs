/*
 * Overview metrics tagged with the name of the date range they cover.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record SocialTrafficOverviewApiItem : TrafficOverviewMetricsApiModel
{
    public string DateRangeName { get; set; } = String.Empty;
}
