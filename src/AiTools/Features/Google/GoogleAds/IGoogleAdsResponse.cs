/*
 * Shared shape for Google Ads responses: a settable success flag and a message.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

public interface IGoogleAdsResponse
{
    bool IsSuccess { get; set; }
    string Message { get; set; }
}
