/*
 * Request for the account list, holding only a user id that is set once through the constructor.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public class ListGoogleAnalyticsAccountsApiRequest
{
    public ListGoogleAnalyticsAccountsApiRequest(string userId)
    {
        UserId = userId;
    }

    public string UserId { get; }
}
