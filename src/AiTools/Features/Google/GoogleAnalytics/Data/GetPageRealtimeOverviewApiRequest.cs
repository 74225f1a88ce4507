/*
 * Realtime overview request that adds a page title to the property request.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageRealtimeOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        public string PageTitle { get; set; } = string.Empty;
    }
}
