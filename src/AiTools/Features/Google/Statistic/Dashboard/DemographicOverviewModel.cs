/*
 * Overview payload comparing the current and previous periods. Both periods and Trend start
 * non-null, with Trend empty.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicOverviewModel
{
    public DemographicOverviewMetricsModel Current { get; set; } = new();
    public DemographicOverviewMetricsModel Previous { get; set; } = new();
    public IEnumerable<DemographicOverviewTrendItemModel> Trend { get; set; } = [];
    public string CurrencyCode { get; set; } = string.Empty;
}
