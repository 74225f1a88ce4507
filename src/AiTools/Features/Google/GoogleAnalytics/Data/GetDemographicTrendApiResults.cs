/*
 * Result of a demographic trend report, recording the dimension, metric and period type used, with
 * items starting as an empty list.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record GetDemographicTrendApiResults : GoogleAnalyticsDataApiResults
{
    public string Dimension { get; set; } = string.Empty;

    public string Metric { get; set; } = string.Empty;

    public Dorvatix.CMS.AiAssistant.Data.Types.GscPeriodType PeriodType { get; set; }

    public IEnumerable<DemographicTrendApiItem> Items { get; set; } = [];
}
