// Stand-in for GoogleAdsConfig (namespace Google.Ads.GoogleAds.Config) and OAuth2Flow (namespace
// Google.Ads.Gax.Config) from the Google Ads client library (not served here): the settings the
// add-on's client factory fills in. Reading the OAuth2 secrets parses the service-account JSON.
using System.Text.Json;

namespace Google.Ads.Gax.Config
{
    public enum OAuth2Flow
    {
        APPLICATION,
        SERVICE_ACCOUNT,
    }
}

namespace Google.Ads.GoogleAds.Config
{
    using Google.Ads.Gax.Config;

    public class GoogleAdsConfig
    {
        /// <summary>Settings by their library names, e.g. "DeveloperToken", "LoginCustomerId".</summary>
        public GoogleAdsConfig(Dictionary<string, string> settings)
        {
            DeveloperToken = settings.GetValueOrDefault("DeveloperToken", "");
            LoginCustomerId = settings.GetValueOrDefault("LoginCustomerId", "");
            LinkedCustomerId = settings.GetValueOrDefault("LinkedCustomerId", "");
            if (Enum.TryParse<OAuth2Flow>(settings.GetValueOrDefault("OAuth2Mode", ""), out var mode))
            {
                OAuth2Mode = mode;
            }
        }

        public string DeveloperToken { get; set; } = "";
        public string LoginCustomerId { get; set; } = "";
        public string LinkedCustomerId { get; set; } = "";
        public OAuth2Flow OAuth2Mode { get; set; } = OAuth2Flow.APPLICATION;
        public string OAuth2ServiceAccountEmail { get; private set; } = "";
        public string OAuth2PrivateKey { get; private set; } = "";
        public string OAuth2TokenUri { get; private set; } = "";

        /// <summary>Reads a service-account key (client_email, private_key, token_uri).</summary>
        public void LoadOAuth2SecretsFromStream(TextReader reader)
        {
            using var document = JsonDocument.Parse(reader.ReadToEnd());
            var root = document.RootElement;
            OAuth2ServiceAccountEmail = root.TryGetProperty("client_email", out var email) ? email.GetString() ?? "" : "";
            OAuth2PrivateKey = root.TryGetProperty("private_key", out var key) ? key.GetString() ?? "" : "";
            OAuth2TokenUri = root.TryGetProperty("token_uri", out var uri) ? uri.GetString() ?? "" : "";
        }
    }
}
