/*
 * Distribution payload holding the dimension and metric names, the overall Total and the per-value
 * Items. Items defaults to empty and CurrencyCode to an empty string.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicDistributionModel
{
    public string Dimension { get; set; } = string.Empty;
    public string Metric { get; set; } = string.Empty;
    public decimal Total { get; set; }
    public IEnumerable<DemographicDistributionItemModel> Items { get; set; } = [];
    public string CurrencyCode { get; set; } = string.Empty;
}
