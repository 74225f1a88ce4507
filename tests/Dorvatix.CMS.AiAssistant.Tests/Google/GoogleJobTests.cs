/*
 * Exercises the Google features on services from GoogleTestServices.Create. It covers the hourly
 * sync job run through the scheduler, each GA4 dashboard service, the Analytics admin and Search
 * Console site lists, the error messages for an unknown account or connection, and keyword
 * matching of Search Console rows. The keyword test reaches protected sync code through a small
 * subclass and needs no services.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard.Realtime;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.Licensing;
using EPiServer.Scheduler;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Google;

/// <summary>
/// The Google jobs as the add-on joins them: licensed jobs stop at the licence refusal, the rest
/// answer from the Google stand-in.
/// </summary>
public class GoogleJobTests
{
    [Fact]
    public async Task Sync_job_runs_from_the_scheduler_and_stops_at_the_licence_refusal()
    {
        var services = GoogleTestServices.Create();
        // The job is looked up in the scheduler registry by its Guid, so a missing registration
        // fails here.
        var job = services.GetRequiredService<ScheduledJobRegistry>().Get(GoogleDataScheduledJob.Guid);

        Assert.Equal(TimeSpan.FromHours(1), job!.Interval);
        // RunAsync returns the job's result message, which must be the refusal, and the job must
        // be recorded as not succeeded.
        Assert.Equal(LicenseService.RefusalMessage, await services.GetRequiredService<ScheduledJobExecutor>().RunAsync(job));
        Assert.False(job.LastSucceeded);
    }

    /// <summary>
    /// One delegate per GA4 dashboard service, each called with a default request; the theory runs
    /// each one against newly created services.
    /// </summary>
    public static TheoryData<Func<IServiceProvider, Task>> Dashboards => new()
    {
        s => s.GetRequiredService<ITrafficAcquisitionDashboardService>().GetTrafficAcquisitionOverviewAsync(new()),
        s => s.GetRequiredService<IAiTrafficDashboardService>().GetAiTrafficOverviewAsync(new()),
        s => s.GetRequiredService<ICampaignDashboardService>().GetCampaignOverviewAsync(new()),
        s => s.GetRequiredService<IDemographicDashboardService>().GetDemographicOverviewAsync(new()),
        s => s.GetRequiredService<IEventDashboardService>().GetEventOverviewAsync(new()),
        s => s.GetRequiredService<IGeographicDashboardService>().GetGeographicCoverageAsync(new()),
        s => s.GetRequiredService<ILandingPageDashboardService>().GetLandingPageOverviewAsync(new()),
        s => s.GetRequiredService<IRealtimeDashboardService>().GetRealtimeStatisticsAsync(new()),
        s => s.GetRequiredService<IRetentionDashboardService>().GetRetentionOverviewAsync(new()),
        s => s.GetRequiredService<ISocialDashboardService>().GetSocialTrafficOverviewAsync(new()),
        s => s.GetRequiredService<ITechnologyDashboardService>().GetTechnologyDeviceOverviewAsync(new()),
        s => s.GetRequiredService<ISeoDashboardService>().GetTrafficSourcesAsync(new()),
    };

    [Theory]
    [MemberData(nameof(Dashboards))]
    public async Task Every_GA4_dashboard_answers_with_the_licence_refusal(Func<IServiceProvider, Task> dashboard)
    {
        // A dashboard does not return an error result; it throws LicenseException carrying the
        // refusal text.
        var exception = await Assert.ThrowsAsync<LicenseException>(() => dashboard(GoogleTestServices.Create()));
        Assert.Equal(LicenseService.RefusalMessage, exception.Message);
    }

    [Fact]
    public async Task Admin_lists_and_search_console_sites_come_from_the_configured_account()
    {
        var services = GoogleTestServices.Create();
        var admin = services.GetRequiredService<IGoogleAnalyticsAdminService>();

        var accounts = await admin.ListAccountsAsync(CancellationToken.None);
        var properties = await admin.ListPropertiesAsync(new() { GoogleAnalyticAccountId = "1001", Email = GoogleTestServices.AccountEmail }, CancellationToken.None);
        var streams = await admin.ListPropertyDataStreamsAsync(new() { PropertyId = "2001", Email = GoogleTestServices.AccountEmail }, CancellationToken.None);
        var sites = await services.GetRequiredService<IGoogleSiteService>().ListSitesAsync(CancellationToken.None);

        Assert.Equal(["1000", "1001"], accounts.Data.Select(x => x.AccountId));
        Assert.All(accounts.Data, x => Assert.Equal(GoogleTestServices.AccountEmail, x.Email));
        Assert.Equal("Europe/Stockholm", Assert.Single(properties.Data).TimeZone);
        Assert.Equal(["3001", "3002"], streams.Data.Select(x => x.DataStreamId));
        // The stream's default URI has no trailing slash, while the Search Console site URL has
        // one.
        Assert.Equal("http://127.0.0.1:5080", streams.Data.First().DefaultUri);
        Assert.Contains(sites.Data, x => x.Url == "http://127.0.0.1:5080/" && x.Email == GoogleTestServices.AccountEmail);
        // The first argument is null!, and the time zone is still found from the account email and
        // the property id.
        Assert.Equal("Europe/Stockholm", await admin.GetMappedPropertyTimeZoneAsync(null!, GoogleTestServices.AccountEmail, "2001"));
    }

    [Fact]
    public async Task Unknown_account_and_missing_connection_get_the_add_ons_own_errors()
    {
        var services = GoogleTestServices.Create();
        var properties = await services.GetRequiredService<IGoogleAnalyticsAdminService>()
            .ListPropertiesAsync(new() { GoogleAnalyticAccountId = "1000", Email = "someone@else.example" }, CancellationToken.None);
        // The request is built with the email "x" and then copied with an email that no configured
        // account has, so the service account lookup fails.
        var report = await services.GetRequiredService<IGoogleAnalyticsDataService>()
            .GetTrafficSourcesAsync(GoogleTestServices.Request(new GetTrafficSourcesApiRequest { Limit = 5, Email = "x" }) with { Email = "someone@else.example" }, CancellationToken.None);
        // RefreshConnectionAsync returns the error text itself rather than a result object.
        var refresh = await services.GetRequiredService<IGoogleConnectionService>().RefreshConnectionAsync(new GoogleConnection { Email = "a@b.example" });

        Assert.False(properties.IsSuccess);
        Assert.Equal("Failed to get Google Analytics properties", properties.Message);
        Assert.False(report.IsSuccess);
        Assert.Equal("Google service account not found.", report.Message);
        Assert.Equal("Failed to refresh the Google access token.", refresh);
    }

    [Fact]
    public void Search_console_sync_stores_a_keyword_row_under_its_phrase_whatever_its_letter_case()
    {
        // The sync registers "Blue Shoes" and "blue shoes" once (case-insensitive set), so only
        // the first spelling is stored; the second row still belongs to that phrase.
        var page = new GscPage { Id = Guid.NewGuid(), Url = "http://127.0.0.1:5080/shoes" };
        var keyword = new GscKeyword { Id = Guid.NewGuid(), Keyword = "Blue Shoes" };
        var day = DateTime.UtcNow.Date.AddDays(-5);

        // Rows are matched to the page by URL and to keywords by phrase. The third row has no
        // keyword, so its metric gets a null keyword id. The ids come back in input order:
        // keyword, keyword, null.
        var (newMetrics, _) = new SearchAnalyticSync().Process([page], [keyword], [
            new SitePageKeywordAnalyticModel { Page = page.Url, Keyword = "Blue Shoes", Date = day, Clicks = 2, Impressions = 10, Position = 3 },
            new SitePageKeywordAnalyticModel { Page = page.Url, Keyword = "blue shoes", Date = day, Clicks = 1, Impressions = 4, Position = 5 },
            new SitePageKeywordAnalyticModel { Page = page.Url, Date = day, Clicks = 3, Impressions = 14, Position = 4 }]);

        Assert.Equal([keyword.Id, keyword.Id, null], newMetrics.Select(x => x.GscKeywordId));
    }

    /// <summary>
    /// Exposes the protected ProcessMetricsForSyncing with a new SiteMapping and an empty list as
    /// its fourth argument, and returns the new and updated metrics.
    /// </summary>
    private sealed class SearchAnalyticSync : GoogleSearchAnalyticSynchronizerBase
    {
        public (List<GscPageKeyword> New, List<GscPageKeyword> Updated) Process(List<GscPage> pages, List<GscKeyword> keywords, List<SitePageKeywordAnalyticModel> rows)
            => ProcessMetricsForSyncing(new SiteMapping(), pages, keywords, [], rows);
    }
}
