// Stand-in for GoogleAdsClient (namespace Google.Ads.GoogleAds.Lib) from the Google Ads client
// library (not served here). The add-on builds it but calls nothing on it (its Ads traffic goes
// over REST), so it only holds its config.
using Google.Ads.GoogleAds.Config;

namespace Google.Ads.GoogleAds.Lib
{
    public class GoogleAdsClient
    {
        public GoogleAdsClient(GoogleAdsConfig config) => Config = config;

        public GoogleAdsConfig Config { get; }
    }
}

