/*
 * Wraps the list of analytics properties sent back to the assistant.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public class ListGoogleAnalyticsPropertiesResponse : ListResponse<GoogleAnalyticsPropertyModel>
    {
    }
}
