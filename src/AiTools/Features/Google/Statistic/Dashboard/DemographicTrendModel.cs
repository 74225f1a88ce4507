/*
 * Trend payload. It names the period type, dimension and metric that apply to every item, and
 * Items defaults to empty.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicTrendModel
{
    public Dorvatix.CMS.AiAssistant.Data.Types.GscPeriodType PeriodType { get; set; }
    public string Dimension { get; set; } = string.Empty;
    public string Metric { get; set; } = string.Empty;
    public IEnumerable<DemographicTrendItemModel> Items { get; set; } = [];
}
