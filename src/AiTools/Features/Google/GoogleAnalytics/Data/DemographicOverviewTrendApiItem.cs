/*
 * Overview metrics for one trend period, keyed by a date range.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using JetBrains.Annotations;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record DemographicOverviewTrendApiItem : TrafficOverviewMetricsApiModel
{
    /// <summary>
    /// Starts as null despite its non-nullable type, so it holds a value only once set.
    /// </summary>
    public DateRange DateRange { get; set; } = default!;

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
