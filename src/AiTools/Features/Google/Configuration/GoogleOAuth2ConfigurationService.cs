/*
 * Fetches the Google OAuth2 sign-in settings from the remote service and wraps them in a response
 * object. GetHttpClient from the base class supplies the client, and the relative path is resolved
 * against that client's base address. Every failure ends in the same unsuccessful response with a
 * localized message: a non-success status, a body that deserializes to null, or an exception.
 */
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Configuration;

internal class GoogleOAuth2ConfigurationService(DorvatixOptions options,
    AiAssistantHttpClientFactory httpClientFactory,
    ILocalizationService localizationService) 
    : GoogleServiceBase(options, httpClientFactory), IGoogleOAuth2ConfigurationService
{
    private readonly ILocalizationService _localizationService = localizationService;
    private const string _oauth2ConfigurationPath = "api/integrations/GoogleConfiguration/OAuth2";

    public async Task<GetGoogleOAuth2ConfigurationResponse> GetOAuth2ConfigurationAsync()
    {
        try
        {
            HttpClient httpClient = GetHttpClient();

            HttpResponseMessage response = await httpClient.GetAsync(_oauth2ConfigurationPath);
            if (response.IsSuccessStatusCode)
            {
                string contentString = await response.Content.ReadAsStringAsync();
                var googleOAuth2ConfigurationModel = UnifiedJsonSerializer.Deserialize<GoogleOAuth2ConfigurationModel>(contentString);

                if (googleOAuth2ConfigurationModel is not null)
                {
                    return new GetGoogleOAuth2ConfigurationResponse
                    {
                        IsSuccess = true,
                        Data = googleOAuth2ConfigurationModel
                    };
                }
            }
        }
        catch (Exception ex)
        {
            // Only exceptions are logged, with their message; the other failure paths return
            // without a log entry.
            Logger.Log(Level.Error, ex.Message, ex);
        }

        return new GetGoogleOAuth2ConfigurationResponse
        {
            IsSuccess = false,
            Message = _localizationService.Translate(() => LocalizationResources.SeoManager.FailToGetOAuth2Config)
        };
    }
}
