/*
 * Result of a demographic overview trend: one metrics item per period, starting as an empty list
 * rather than null.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record GetDemographicOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<DemographicOverviewTrendApiItem> Items { get; set; } = [];
}
