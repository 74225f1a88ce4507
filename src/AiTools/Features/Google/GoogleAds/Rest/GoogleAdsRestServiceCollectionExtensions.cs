/*
 * Registers the Google Ads REST layer: its options (section Dorvatix:GoogleAdsApi; BaseUrl points
 * the client at another server), the service-account token provider, the typed HTTP client and
 * the reporting service built on it.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

internal static class GoogleAdsRestServiceCollectionExtensions
{
    public const string SectionName = DorvatixOptions.SectionName + ":GoogleAdsApi";

    public static IServiceCollection AddGoogleAdsRest(this IServiceCollection services)
    {
        services.AddOptions<GoogleAdsApiOptions>().BindConfiguration(SectionName);
        services.AddSingleton<IGoogleAdsAccessTokenProvider, GoogleAdsAccessTokenProvider>();
        services.AddHttpClient<IGoogleAdsRestClient, GoogleAdsRestClient>((provider, client) =>
        {
            client.BaseAddress = new Uri(provider.GetRequiredService<IOptions<GoogleAdsApiOptions>>().Value.BaseUrl);
            // Each request has its own timeout (GoogleAdsApiOptions.Timeout) and retries.
            client.Timeout = Timeout.InfiniteTimeSpan;
        });
        services.AddScoped<IGoogleAdsReportingService, GoogleAdsReportingService>();
        return services;
    }
}
