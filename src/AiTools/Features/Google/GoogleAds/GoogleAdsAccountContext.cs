/*
 * Pairs a Google Ads request context with an email address so the two travel as one value; nothing
 * here checks either of them.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

internal class GoogleAdsAccountContext
{
    public GoogleAdsAccountContext(GoogleAdsRequestContext client, string email)
    {
        this.Client = client;
        this.Email = email;
    }

    public GoogleAdsRequestContext Client { get; set; }
    public string Email { get; set; }
}
