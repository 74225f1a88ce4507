/*
 * Builds the service container the Google tests resolve from, registered the way a site would:
 * configuration, logging, AddCmsStandIn, AddCmsUI, then AddAiAssistant with one Google service
 * account. When a test passes wrapDataClient, the data service factory is replaced by one that
 * hands each new BetaAnalyticsDataClient to that function first. Request stamps the shared
 * account, property and data stream ids onto a request, and DaysAgo turns a day offset into the
 * date string the reports take.
 */
using System.Security.Cryptography;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.Configuration;
using EPiServer.Cms.Shell;
using EPiServer.ServiceLocation;
using EPiServer.StandIn;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Google;

/// <summary>
/// The add-on as a site registers it (after the CMS stand-in), with one Google service account, so the Google clients go
/// to the in-process Google stand-in (stubs/Google.StandIn) with that account's credential.
/// </summary>
internal static class GoogleTestServices
{
    /// <summary>
    /// Request puts these ids on every report request, and Create registers this account, so the
    /// requests and the registration agree.
    /// </summary>
    public const string AccountEmail = "reports@example-project.iam.gserviceaccount.com";
    public const string PropertyId = "2000";
    public const string DataStreamId = "3000";

    /// <summary>
    /// A new 2048-bit RSA key is made once per test run and exported as PKCS#8 PEM to serve as the
    /// service account's credential.
    /// </summary>
    private static readonly string PrivateKey = RSA.Create(2048).ExportPkcs8PrivateKeyPem();

    public static IServiceProvider Create(Func<BetaAnalyticsDataClient, BetaAnalyticsDataClient>? wrapDataClient = null)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:EPiServerDB"] = "Server=127.0.0.1,1433;Database=ExampleCms;User Id=example;Password=example;Connect Timeout=2;Encrypt=False",
        }).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddLogging();
        services.AddCmsStandIn(configuration).AddCmsUI();
        services.AddAiAssistant(options => options.GoogleServices.Accounts = [new GoogleServiceAccountOptions { ClientEmail = AccountEmail, PrivateKey = PrivateKey }]);
        // The wrapping factory is registered after AddAiAssistant, so resolving
        // IGoogleAnalyticsDataServiceFactory returns it as the last registration. The real factory
        // is built with ActivatorUtilities because resolving it through the interface would return
        // the wrapper itself.
        if (wrapDataClient is not null)
        {
            services.AddScoped<IGoogleAnalyticsDataServiceFactory>(provider => new WrappingDataServiceFactory(
                ActivatorUtilities.CreateInstance<GoogleAnalyticsDataServiceFactory>(provider), wrapDataClient));
        }

        var provider = services.BuildServiceProvider();
        // Points the global ServiceLocator at this container so that code looking services up
        // through it sees the same registrations. The most recent Create call wins.
        ServiceLocator.SetServiceProvider(provider);
        // Services come from a scope so that scoped registrations, such as the replacement
        // factory, can be resolved.
        return provider.CreateScope().ServiceProvider;
    }

    /// <summary>
    /// Sets the fields on the given object and returns that same object, so callers can chain a
    /// with expression or pass it straight on.
    /// </summary>
    public static T Request<T>(T request) where T : GetGoogleAnalyticsPropertyApiRequest
    {
        request.Email = AccountEmail;
        request.PropertyId = PropertyId;
        request.DataStreamId = DataStreamId;
        return request;
    }

    /// <summary>yyyy-MM-dd of the day the given number of days back.</summary>
    public static string DaysAgo(int days) => DateTime.UtcNow.Date.AddDays(-days).ToString("yyyy-MM-dd");

    /// <summary>
    /// Both ways of creating a client pass the result through wrap, so the wrapper is used whether
    /// the service signs in with an access token or a service account.
    /// </summary>
    private sealed class WrappingDataServiceFactory(IGoogleAnalyticsDataServiceFactory inner, Func<BetaAnalyticsDataClient, BetaAnalyticsDataClient> wrap)
        : IGoogleAnalyticsDataServiceFactory
    {
        public async Task<BetaAnalyticsDataClient> CreateFromAccessTokenAsync(string accessToken, CancellationToken cancellationToken = default)
            => wrap(await inner.CreateFromAccessTokenAsync(accessToken, cancellationToken));

        public async Task<BetaAnalyticsDataClient> CreateFromServiceAccountAsync(string clientEmail, CancellationToken cancellationToken = default)
            => wrap(await inner.CreateFromServiceAccountAsync(clientEmail, cancellationToken));
    }
}
