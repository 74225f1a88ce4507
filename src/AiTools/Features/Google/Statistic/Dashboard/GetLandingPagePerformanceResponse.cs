/*
 * Paged response for performance rows, adding a TotalSessions count and a currency code beside the
 * paged items.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPagePerformanceResponse : GoogleAnalyticsPagedListResponse<LandingPagePerformanceItemModel>
{
    public int TotalSessions { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
}
