/*
 * One paged response type serves all three performance lists. Each item adds the dimension value
 * and its percentage to the shared performance metrics, and the response adds total sessions, a
 * currency code and the dimension that Value holds.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TechnologyPerformanceItemModel : TrafficPerformanceMetricsModel
{
    public string Value { get; set; } = string.Empty;

    public decimal Percentage { get; set; }
}

public class GetTechnologyPerformanceResponse : GoogleAnalyticsPagedListResponse<TechnologyPerformanceItemModel>
{
    public int TotalSessions { get; set; }

    public string CurrencyCode { get; set; } = string.Empty;

    public string Dimension { get; set; } = string.Empty;
}
