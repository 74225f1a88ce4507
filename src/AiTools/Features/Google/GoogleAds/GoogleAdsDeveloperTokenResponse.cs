/*
 * JSON body shape returned by the developer-token integration endpoint.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds
{
    internal sealed class GoogleAdsDeveloperTokenResponse
    {
        public string DeveloperToken { get; set; }
    }
}
