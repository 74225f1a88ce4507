/*
 * Settings for Google Ads REST calls: the base address, the API version, a per-request timeout,
 * and the retry count with its base delay.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

public sealed class GoogleAdsApiOptions
{
    public string BaseUrl { get; set; } = "https://googleads.googleapis.com/";
    public string ApiVersion { get; set; } = "v25";
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
    public int MaxRetries { get; set; } = 3;
    public TimeSpan RetryBaseDelay { get; set; } = TimeSpan.FromSeconds(1);
}
