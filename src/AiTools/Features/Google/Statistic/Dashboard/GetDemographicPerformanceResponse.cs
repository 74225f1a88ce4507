/*
 * Performance response: a list of per-value items, with the dimension name and currency code
 * carried beside the list.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicPerformanceResponse : GoogleAnalyticsListResponse<DemographicPerformanceItemModel>
{
    public string Dimension { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = string.Empty;
}
