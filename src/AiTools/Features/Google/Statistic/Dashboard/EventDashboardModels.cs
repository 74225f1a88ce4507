/*
 * Defines the response shape for a paged event breakdown: a page of per-dimension rows, a totals
 * block and a currency code. The two record types derive from the API records and add no members
 * of their own.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetEventBreakdownResponse : GoogleAnalyticsPagedListResponse<EventBreakdownItemModel>
{
    /// <summary>
    /// Initialised to an empty totals record, so Total is never null even when no rows are mapped.
    /// </summary>
    public EventBreakdownTotalModel Total { get; set; } = new();
    public string CurrencyCode { get; set; } = string.Empty;
}

public record EventBreakdownItemModel : EventBreakdownApiItem;

public record EventBreakdownTotalModel : EventBreakdownMetricsApiModel;
