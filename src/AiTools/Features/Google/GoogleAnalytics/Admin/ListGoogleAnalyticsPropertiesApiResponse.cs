using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Integration.AiService;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

/// <summary>
/// Service result for property listing, carrying a list of property models inside ApiClientResult.
/// </summary>
public class ListGoogleAnalyticsPropertiesApiResponse : ApiClientResult<List<GoogleAnalyticsPropertyModel>>
{
}
