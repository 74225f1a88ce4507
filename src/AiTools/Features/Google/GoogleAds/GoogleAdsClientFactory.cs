/*
 * Builds Google Ads API clients that sign in as a stored service account rather than as an
 * interactive user. The factory looks up the account by its client email and fetches a developer
 * token from the token provider. It then turns the account's email and private key into a
 * service-account JSON document. That document is streamed into the library's OAuth2 settings, and
 * a manager login customer id is added when the caller supplies one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Google.Ads.Gax.Config;
using Google.Ads.GoogleAds.Config;
using Google.Ads.GoogleAds.Lib;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds
{
    internal class GoogleAdsClientFactory : IGoogleAdsClientFactory
    {
        private readonly IGoogleServiceAccountLoader _serviceAccountLoader;
        private readonly IGoogleAdsDeveloperTokenProvider _developerTokenProvider;
        private readonly ILocalizationService _localizationService;

        public GoogleAdsClientFactory(
            IGoogleServiceAccountLoader serviceAccountLoader,
            IGoogleAdsDeveloperTokenProvider developerTokenProvider,
            ILocalizationService localizationService)
        {
            _serviceAccountLoader = serviceAccountLoader;
            _developerTokenProvider = developerTokenProvider;
            _localizationService = localizationService;
        }

        public async Task<GoogleAdsClient> CreateFromServiceAccountAsync(
            string clientEmail,
            string loginCustomerId = null,
            CancellationToken cancellationToken = default)
        {
            // A missing account throws with a localized message before any network call for the
            // developer token is made.
            var account = _serviceAccountLoader.GetAccount(clientEmail)
                ?? throw new InvalidOperationException(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleServiceAccountIsNotConfigured));
            var developerToken = await _developerTokenProvider.GetAsync(cancellationToken);
            var serviceAccountKeyContent = CreateServiceAccountKeyContent(account);

            // The developer token must be in the config before the client is built, because every
            // Ads API call carries it.
            var config = CreateBaseGoogleAdsConfig(developerToken);
            config.OAuth2Mode = OAuth2Flow.SERVICE_ACCOUNT;

            // The library reads secrets from a TextReader, so the JSON string is wrapped in an
            // in-memory stream and disposed once loading completes.
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(serviceAccountKeyContent));
            using var reader = new StreamReader(stream);
            config.LoadOAuth2SecretsFromStream(reader);

            // Blank or whitespace ids leave LoginCustomerId unset, so no manager-account header is
            // sent.
            if (!string.IsNullOrWhiteSpace(loginCustomerId))
            {
                config.LoginCustomerId = NormalizeCustomerId(loginCustomerId);
            }

            return new GoogleAdsClient(config);
        }

        /// <summary>
        /// Only the developer token is preset; all other settings keep the library defaults.
        /// </summary>
        private static GoogleAdsConfig CreateBaseGoogleAdsConfig(string developerToken)
        {
            return new GoogleAdsConfig(new Dictionary<string, string>
            {
                ["DeveloperToken"] = developerToken
            });
        }

        /// <summary>
        /// Produces the minimal service-account JSON the OAuth2 loader expects, with a fixed type
        /// and token endpoint.
        /// </summary>
        private static string CreateServiceAccountKeyContent(GoogleServiceAccountOptions account)
        {
            return JsonSerializer.Serialize(new
            {
                type = "service_account",
                client_email = account.ClientEmail,
                private_key = NormalizePrivateKey(account.PrivateKey),
                token_uri = "https://oauth2.googleapis.com/token"
            });
        }

        /// <summary>
        /// Stored keys may hold escaped line breaks, so the two-character sequences backslash-n and
        /// backslash-r become real newline and carriage-return characters.
        /// </summary>
        private static string NormalizePrivateKey(string privateKey)
        {
            return privateKey
                .Replace("\\n", "\n")
                .Replace("\\r", "\r");
        }

        /// <summary>
        /// Dashes are stripped before trimming, so " 123-456-7890 " becomes "1234567890".
        /// </summary>
        private static string NormalizeCustomerId(string customerId)
        {
            return customerId.Replace("-", string.Empty)
                             .Trim();
        }
    }
}
