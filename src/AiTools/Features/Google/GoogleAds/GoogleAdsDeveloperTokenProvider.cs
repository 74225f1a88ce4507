/*
 * Fetches the Google Ads developer token from the integration API and caches it in memory. A
 * cached string is returned at once. Otherwise the API is called with the configured API key, and
 * a failed response or a blank token throws a localized error. Only a successful, non-blank token
 * is cached, for fifteen minutes, so failures are retried on the next call.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds
{
    internal class GoogleAdsDeveloperTokenProvider : GoogleServiceBase, IGoogleAdsDeveloperTokenProvider
    {
        private const string _developerTokenApiPath = "api/integrations/GoogleAds/developer-token";
        private const string _developerTokenCacheKey = "GoogleAds:DeveloperToken";

        private readonly DorvatixOptions _options;
        private readonly ILocalizationService _localizationService;
        private readonly IAiAssistantMemoryCache _memoryCache;

        public GoogleAdsDeveloperTokenProvider(
            DorvatixOptions options,
            AiAssistantHttpClientFactory httpClientFactory,
            ILocalizationService localizationService,
            IAiAssistantMemoryCache memoryCache) : base(options, httpClientFactory)
        {
            _options = options;
            _localizationService = localizationService;
            _memoryCache = memoryCache;
        }

        public async Task<string> GetAsync(CancellationToken cancellationToken = default)
        {
            // The "is string" pattern also treats a missing entry or a non-string value as a cache
            // miss.
            if (_memoryCache.Get(_developerTokenCacheKey) is string cachedDeveloperToken)
            {
                return cachedDeveloperToken;
            }

            var httpClient = GetHttpClient();

            // The integration API authenticates this call through the x-api-key header taken from
            // the assistant options.
            httpClient.DefaultRequestHeaders.Add("x-api-key", _options.AiAssistantOptions.ApiKey);

            using var response = await httpClient.GetAsync(_developerTokenApiPath, cancellationToken)
                                                  .ConfigureAwait(false);
            // The body is read before the status check, but it is only parsed after a success
            // status.
            var content = await response.Content.ReadAsStringAsync()
                                        .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                throw new InvalidOperationException(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.GoogleAdsSettingIsNotConfigured));
            }

            var body = UnifiedJsonSerializer.Deserialize<GoogleAdsDeveloperTokenResponse>(content);

            // Both a body that will not parse to an object and an empty token give the same "not
            // configured" error.
            if (string.IsNullOrWhiteSpace(body?.DeveloperToken))
            {
                throw new InvalidOperationException(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAds.GoogleAdsSettingIsNotConfigured));
            }

            // Size 64 counts against the size limit of a size-bounded cache, and the entry expires
            // after fifteen minutes.
            _memoryCache.SetWithSize(_developerTokenCacheKey, body.DeveloperToken, 64, TimeSpan.FromMinutes(15));

            return body.DeveloperToken;
        }
    }
}
