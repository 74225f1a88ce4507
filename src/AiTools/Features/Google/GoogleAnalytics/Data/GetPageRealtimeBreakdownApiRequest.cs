/*
 * Adds a dimension to group by and a cap on result rows, five by default, to the overview request.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageRealtimeBreakdownApiRequest : GetPageRealtimeOverviewApiRequest {
    public string Dimension { get; set; } = string.Empty;
    public int Limit { get; set; } = 5;
}
