/*
 * Declares one parameterless asynchronous call that returns the Google OAuth2 configuration
 * response.
 */
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Configuration;

public interface IGoogleOAuth2ConfigurationService
{
    Task<GetGoogleOAuth2ConfigurationResponse> GetOAuth2ConfigurationAsync();
}
