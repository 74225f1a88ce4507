/*
 * Carries the success flag, the message and the OAuth2 settings as Data.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Configuration;

public class GetGoogleOAuth2ConfigurationResponse : ResultDataResponse<GoogleOAuth2ConfigurationModel>
{
    public GetGoogleOAuth2ConfigurationResponse()
    {
    }
}
