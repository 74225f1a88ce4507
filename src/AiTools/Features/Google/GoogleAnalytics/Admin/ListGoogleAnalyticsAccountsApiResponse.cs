using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Integration.AiService;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

/// <summary>
/// Service result for account listing, carrying a list of account models inside ApiClientResult.
/// </summary>
public class ListGoogleAnalyticsAccountsApiResponse : ApiClientResult<List<GoogleAnalyticsAccountModel>>
{
}
