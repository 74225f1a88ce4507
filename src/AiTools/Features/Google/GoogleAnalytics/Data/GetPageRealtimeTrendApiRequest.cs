/*
 * Realtime trend request taking exactly the same fields as the realtime overview request.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageRealtimeTrendApiRequest : GetPageRealtimeOverviewApiRequest;
}
