/*
 * Builds authenticated HttpClients for the AI service and the Analyzer API from shared options.
 * The AI service address comes from ApiBaseUrl, or when that is blank from one of four built-in
 * hosts chosen by environment and the UseTls12 flag. The Analyzer address comes from
 * AnalyzerApiBasePath alone, with no fallback. Both clients carry the API key and a base64 user
 * header, and the Analyzer client also gets a bearer token.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.Services;

public abstract class ApiServiceBase
{
    protected readonly DorvatixOptions Options;
    protected readonly AiAssistantHttpClientFactory HttpClientFactory;
    protected readonly ILocalizationService LocalizationService;

    protected ApiServiceBase(
        DorvatixOptions options,
        AiAssistantHttpClientFactory httpClientFactory,
        ILocalizationService localizationService)
    {
        Options = options;
        HttpClientFactory = httpClientFactory;
        LocalizationService = localizationService;
    }

    /// <summary>
    /// Only absolute URIs pass, and a relative, blank or null value throws a localized
    /// ArgumentException.
    /// </summary>
    Uri GetApiBaseUri(string apiBaseUrl)
    {
        if (!Uri.TryCreate(apiBaseUrl, UriKind.Absolute, out var apiBaseUri))
        {
            throw new ArgumentException(
                LocalizationService.Translate(() =>
                    LocalizationResources.ServiceConnector.DorvatixAi.AiServiceMakeSureRightFormat));
        }

        return apiBaseUri;
    }

    Uri GetApiBaseUri()
    {
        var aiAssistantOptions = Options.AiAssistantOptions;
        var apiBaseUrl = string.IsNullOrWhiteSpace(aiAssistantOptions.ApiBaseUrl)
            ? GetApiBaseUrl(aiAssistantOptions)
            : aiAssistantOptions.ApiBaseUrl;
        return GetApiBaseUri(apiBaseUrl);
    }

    /// <summary>
    /// Example: an integration environment with UseTls12 set gets the integration.service host,
    /// while a non-integration one without it gets the plain aiassistantservice host.
    /// </summary>
    string GetApiBaseUrl(AiAssistantOptions aiAssistantOptions)
    {
        if (EnvironmentNames.IsIntegration(aiAssistantOptions.Environment))
        {
            return aiAssistantOptions.UseTls12
                ? "https://integration.service.aiassistant.example"
                : "https://integration.aiassistantservice.example";
        }

        return aiAssistantOptions.UseTls12
            ? "https://service.aiassistant.example"
            : "https://aiassistantservice.example";
    }

    protected virtual void ConfigureHttpHeaders(HttpClient httpClient, string? userEmailOrUsername = null)
    {
        httpClient.DefaultRequestHeaders.Add("x-api-key", Options.AiAssistantOptions.ApiKey);
        // Without an explicit name, the parameterless helper supplies the value, and a null result
        // is sent as an empty x-user header.
        var emailOrUsernameAsBase64 = userEmailOrUsername is null
            ? PrincipalHelpers.GetEmailOrUsernameAsBase64()
            : PrincipalHelpers.GetEmailOrUsernameAsBase64(userEmailOrUsername);
        httpClient.DefaultRequestHeaders.Add("x-user", emailOrUsernameAsBase64 ?? string.Empty);
    }

    protected virtual HttpClient GetHttpClient(string? userEmailOrUsername = null)
    {
        var apiBaseUri = GetApiBaseUri();
        var httpClient = HttpClientFactory.Create();
        httpClient.BaseAddress = apiBaseUri;
        ConfigureHttpHeaders(httpClient, userEmailOrUsername);

        return httpClient;
    }

    /// <summary>
    /// The HTTP client for the Analyzer API, based at the configured Analyzer API base path and
    /// authorized with the API key as a bearer token.
    /// </summary>
    protected HttpClient GetAnalyzerHttpClient(string? userEmailOrUsername = null)
    {
        var apiBaseUri = GetApiBaseUri(Options.AiAssistantOptions.AnalyzerApiBasePath);
        var httpClient = HttpClientFactory.Create();
        httpClient.BaseAddress = apiBaseUri;
        ConfigureHttpHeaders(httpClient, userEmailOrUsername);
        // The key is trimmed only for the bearer token, while x-api-key gets it as configured, and
        // a blank key leaves Authorization unset.
        var apiKey = Options.AiAssistantOptions.ApiKey?.Trim();
        if (!string.IsNullOrWhiteSpace(apiKey))
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        return httpClient;
    }
}
