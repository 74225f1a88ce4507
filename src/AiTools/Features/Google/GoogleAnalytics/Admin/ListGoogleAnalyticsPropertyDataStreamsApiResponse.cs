using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Integration.AiService;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

/// <summary>
/// Service result for data-stream listing, carrying a list of data-stream models inside
/// ApiClientResult.
/// </summary>
public class ListGoogleAnalyticsPropertyDataStreamsApiResponse : ApiClientResult<List<GoogleAnalyticsPropertyDataStreamModel>>
{
}
