/*
 * Extends the base page statistics with a keyword figure and a series of graph ranges, both empty
 * by default.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DashboardPageStatisticModel : PageStatisticModelBase
{
    public DecimalNumberModel Keywords { get; set; } = new();
    public IEnumerable<SummaryGraphRange> GraphRanges { get; set; } = [];
}
