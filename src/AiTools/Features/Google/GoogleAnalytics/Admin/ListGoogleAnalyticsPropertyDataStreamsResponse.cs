/*
 * Wraps the list of property data streams, each a GoogleAnalyticsPropertyDataStreamModel, sent
 * back to the assistant.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin
{
    public class ListGoogleAnalyticsPropertyDataStreamsResponse : ListResponse<GoogleAnalyticsPropertyDataStreamModel>
    {
    }
}
