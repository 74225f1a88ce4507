/*
 * Seven Google Ads error kinds, numbered implicitly from Authentication 0 to Timeout 6.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

public enum GoogleAdsErrorKind
{
    Authentication,
    Authorization,
    Query,
    Quota,
    Request,
    Transient,
    Timeout
}
