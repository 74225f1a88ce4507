/*
 * Supplies the Azure-specific parts of OpenAiServiceBase. The endpoint paths are built from the
 * configured prefix and API version query string. The HttpClient gets its base address and api-key
 * header from options. IsConfigured is decided once, at construction.
 */
using System;
using System.Net.Http;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Services
{
    public class AzureOpenAiService : OpenAiServiceBase
    {
        private readonly ILocalizationService _localizationService;

        public AzureOpenAiService(DorvatixOptions options, AiAssistantHttpClientFactory httpClientFactory, ILocalizationService localizationService)
            : base(options, httpClientFactory)
        {
            _localizationService = localizationService;
            // Only emptiness is checked here, so a malformed base URL still counts as configured
            // and fails later, in GetHttpClient.
            IsConfigured = !string.IsNullOrEmpty(options.AzureOpenAi.ApiBaseUrl)
                           && !string.IsNullOrEmpty(options.AzureOpenAi.ApiKey);
        }

        protected override string Completions()
        {
            // The result is relative, such as prefix + "/completions?" + version, and HttpClient
            // resolves it against BaseAddress using standard URI combining.
            return Options.AzureOpenAi.ApiPrefix + "/completions?" + Options.AzureOpenAi.ApiVersionQueryString;
        }

        protected override string ChatCompletions()
        {
            return Options.AzureOpenAi.ApiPrefix + "/chat/completions?" + Options.AzureOpenAi.ApiVersionQueryString;
        }

        public override bool IsConfigured { get; }

        protected override HttpClient GetHttpClient()
        {
            // An unparsable base URL throws a localized AiAssistantException each time a client is
            // requested.
            if (!Uri.TryCreate(Options.AzureOpenAi.ApiBaseUrl, UriKind.Absolute, out var baseAddress))
            {
                throw new AiAssistantException(
                    _localizationService.Translate(() => LocalizationResources.AiService.InvalidApiBaseUrl));
            }

            // Every call builds a new client, and the key travels as the api-key header on each
            // request it sends.
            var httpClient = HttpClientFactory.Create(true);
            httpClient.BaseAddress = baseAddress;
            httpClient.DefaultRequestHeaders.Add("api-key", Options.AzureOpenAi.ApiKey);

            return httpClient;
        }
    }
}
