/*
 * Checks the report rules of the GA4 data service end to end. Each test resolves
 * IGoogleAnalyticsDataService from a fresh container built by GoogleTestServices, fills a request
 * through GoogleTestServices.Request and asserts on the returned Result. Sessions are compared
 * across separate date ranges and countries, so the checks rely on the data staying the same
 * between calls within one test. Tests that need to watch or break the gRPC traffic pass a wrap
 * function that puts RecordingClient around the data client, so they can count the metrics in each
 * report or throw ResourceExhausted before a report runs.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Google.Analytics.Data.V1Beta;
using Grpc.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Google;

/// <summary>
/// The rules the GA4 reports are built by, through GoogleAnalyticsDataService against the Google
/// stand-in's data.
/// </summary>
public class GoogleReportRuleTests
{
    /// <summary>
    /// Each call builds a new container, so a wrap given here affects only that one service. With
    /// wrap null, the factory stays as AddAiAssistant registered it.
    /// </summary>
    private static IGoogleAnalyticsDataService DataService(Func<BetaAnalyticsDataClient, BetaAnalyticsDataClient>? wrap = null) =>
        GoogleTestServices.Create(wrap).GetRequiredService<IGoogleAnalyticsDataService>();

    /// <summary>
    /// Both ends are counted back in days from today in UTC and are passed on as given, so
    /// fromDaysAgo should be the larger number: Range(13, 7) covers the week before Range(6, 0). A
    /// null name becomes the empty string.
    /// </summary>
    private static DateRange Range(int fromDaysAgo, int toDaysAgo, string? name = null) =>
        new() { StartDate = GoogleTestServices.DaysAgo(fromDaysAgo), EndDate = GoogleTestServices.DaysAgo(toDaysAgo), Name = name ?? string.Empty };

    /// <summary>
    /// Returns TotalSessions for one range, optionally filtered to one country. It first asserts
    /// that the report succeeded and that its total equals the sum of the rows it returned, so
    /// callers can add the totals of separate calls and compare them.
    /// </summary>
    private static async Task<int> SessionsAsync(IGoogleAnalyticsDataService service, DateRange range, string? countryId = null)
    {
        // Request fills in the account and property and returns the same object, and the with
        // expression then copies it with CountryId set. A null countryId leaves the country unset.
        var result = await service.GetTrafficSourcesAsync(GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = range, Limit = 50 }) with { CountryId = countryId }, CancellationToken.None);
        Assert.True(result.IsSuccess, result.Message);
        Assert.Equal(result.Data.TotalSessions, result.Data.Items.Sum(x => x.Sessions));
        return result.Data.TotalSessions;
    }

    [Fact]
    public async Task Date_ranges_split_the_sessions_and_compared_ranges_come_back_by_name()
    {
        var service = DataService();

        var whole = await SessionsAsync(service, Range(13, 0));
        // The sum check below means little unless there is traffic at all.
        Assert.True(whole > 0);
        // Days 13 to 7 and days 6 to 0 meet without overlapping and together cover the same 14
        // days as 13 to 0, so their two totals must add up to the whole.
        Assert.Equal(whole, await SessionsAsync(service, Range(13, 7)) + await SessionsAsync(service, Range(6, 0)));

        var overview = await service.GetTrafficAcquisitionOverviewAsync(GoogleTestServices.Request(new GetTrafficAcquisitionOverviewApiRequest
        {
            DateRanges = [Range(6, 0, "current"), Range(13, 7, "previous")]
        }), CancellationToken.None);
        Assert.True(overview.IsSuccess, overview.Message);
        // Names are sorted before comparing, so the test does not depend on the order the rows
        // come back in.
        Assert.Equal(["current", "previous"], overview.Data.Items.Select(x => x.DateRangeName).Order());
        // Single also requires exactly one current row, and that row must match a plain report
        // over the same range, so comparing two ranges does not change either range's numbers.
        Assert.Equal(await SessionsAsync(service, Range(6, 0)), overview.Data.Items.Single(x => x.DateRangeName == "current").Sessions);
    }

    [Fact]
    public async Task A_range_that_ends_before_it_starts_gets_the_add_ons_own_error()
    {
        // Range(0, 6) starts today and ends six days ago, so the end falls before the start.
        var result = await DataService().GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(0, 6), Limit = 5 }), CancellationToken.None);

        Assert.False(result.IsSuccess);
        // The failure comes back as a failed Result carrying the service's generic traffic sources
        // message, not as an exception.
        Assert.Equal("An error occurred while fetching traffic sources.", result.Message);
    }

    [Fact]
    public async Task Country_filter_splits_the_property_total()
    {
        var service = DataService();
        // Countries are listed for the same property and account that Request puts on the report
        // calls.
        var countries = await service.ListPropertyCountriesAsync(new() { PropertyId = GoogleTestServices.PropertyId, Email = GoogleTestServices.AccountEmail });
        Assert.True(countries.IsSuccess, countries.Message);

        var perCountry = 0;
        foreach (var country in countries.Data)
        {
            // Twenty-eight days (27 back to 0) are summed country by country. The assertion below
            // needs every session to fall in exactly one listed country.
            perCountry += await SessionsAsync(service, Range(27, 0), country.Id);
        }

        Assert.Equal(await SessionsAsync(service, Range(27, 0)), perCountry);
    }

    [Theory]
    [InlineData("sessions", true)]
    [InlineData("value", false)]
    public async Task Technology_performance_is_sorted_as_asked(string sortBy, bool sortDesc)
    {
        // The two cases are sessions descending and value ascending, and value is compared in
        // ordinal string order.
        var result = await DataService().GetTechnologyPerformanceAsync(GoogleTestServices.Request(new GetTechnologyPerformanceApiRequest
        {
            DateRange = Range(27, 0), Dimension = TechnologyPerformanceDimension.Browser, Limit = 10, SortBy = sortBy, SortDesc = sortDesc
        }), CancellationToken.None);

        Assert.True(result.IsSuccess, result.Message);
        var items = result.Data.Items.ToList();
        // At least two rows are needed, or any order would pass.
        Assert.True(items.Count > 1);
        Assert.Equal("browser", result.Data.Dimension);
        // Each branch rebuilds the expected order from the returned rows and compares it with the
        // order the service gave.
        if (sortBy == "sessions")
            Assert.Equal(items.OrderByDescending(x => x.Sessions).Select(x => x.Sessions), items.Select(x => x.Sessions));
        else
            Assert.Equal(items.Select(x => x.Value).Order(StringComparer.Ordinal), items.Select(x => x.Value));
    }

    /// <summary>
    /// The sort key is matched by case, so "Sessions" is refused while "sessions" is accepted
    /// elsewhere. A limit of 0 and a negative offset are refused as well.
    /// </summary>
    [Theory]
    [InlineData("Sessions", 10, 0)]
    [InlineData("sessions", 0, 0)]
    [InlineData("sessions", 10, -1)]
    public async Task Technology_performance_refuses_unknown_sorts_and_bad_paging(string sortBy, int limit, int offset)
    {
        var result = await DataService().GetTechnologyPerformanceAsync(GoogleTestServices.Request(new GetTechnologyPerformanceApiRequest
        {
            DateRange = Range(27, 0), Dimension = TechnologyPerformanceDimension.Browser, Limit = limit, Offset = offset, SortBy = sortBy
        }), CancellationToken.None);

        // Each bad input ends as a failed Result with the same generic message, not as an
        // exception.
        Assert.False(result.IsSuccess);
        Assert.Equal("An error occurred while fetching technology performance.", result.Message);
    }

    [Fact]
    public async Task Pages_of_landing_pages_join_up_and_a_long_metric_list_is_split_into_reports_of_ten()
    {
        // Holds one entry for each report request the service runs: that request's metric count.
        var metricCounts = new List<int>();
        var service = DataService(client => new RecordingClient(client, request => metricCounts.Add(request.Metrics.Count)));
        Task<global::Dorvatix.CMS.AiAssistant.Result<GetLandingPagePerformanceApiResults>> Page(int offset, int limit) =>
            service.GetLandingPagePerformanceAsync(GoogleTestServices.Request(new GetLandingPagePerformanceApiRequest
            {
                DateRange = Range(27, 0), Offset = offset, Limit = limit, SortBy = "sessions", SortDesc = true
            }), CancellationToken.None);

        // Pages of two rows at offsets 0 and 2 are set against one page of four over the same
        // sorted rows. Rows 0 to 1 followed by rows 2 to 3 must equal rows 0 to 3 in order, and
        // RowCount must not change with paging.
        var first = await Page(0, 2);
        var second = await Page(2, 2);
        var both = await Page(0, 4);

        Assert.True(both.IsSuccess, both.Message);
        Assert.Equal(both.Data.Items.Select(x => x.LandingPage), first.Data.Items.Concat(second.Data.Items).Select(x => x.LandingPage));
        Assert.Equal(both.Data.RowCount, first.Data.RowCount);
        // Sessions and event count must both be above zero in every row, so the values from the
        // metric reports reach each landing page.
        Assert.All(both.Data.Items, x => Assert.True(x.Sessions > 0 && x.EventCount > 0));
        // No single report may ask for more than ten metrics.
        Assert.All(metricCounts, count => Assert.InRange(count, 1, 10));
        // Six or more reports from three page calls means about two reports per call, which
        // matches a metric list longer than ten being split.
        Assert.True(metricCounts.Count >= 6);
    }

    [Fact]
    public async Task Exhausted_property_tokens_raise_the_quota_exception()
    {
        // The callback throws before the inner client is reached, so every report fails with
        // ResourceExhausted and the property tokens detail. The service must then raise
        // GoogleAnalyticsPropertyQuotaExceededException instead of returning a failed Result.
        var service = DataService(client => new RecordingClient(client, _ => throw Exhausted("Exhausted property tokens per day quota.")));

        await Assert.ThrowsAsync<GoogleAnalyticsPropertyQuotaExceededException>(() => service.GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(6, 0), Limit = 5 }), CancellationToken.None));
    }

    [Fact]
    public async Task A_concurrent_request_limit_is_retried_and_then_answered()
    {
        // Counts report attempts; only the first attempt throws, and it carries the concurrent
        // requests detail.
        var calls = 0;
        var service = DataService(client => new RecordingClient(client, _ =>
        {
            if (++calls == 1) throw Exhausted("Exhausted concurrent requests quota.");
        }));

        var result = await service.GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(6, 0), Limit = 5 }), CancellationToken.None);

        Assert.True(result.IsSuccess, result.Message);
        // Two calls means exactly one retry after the concurrent limit, and the service returns
        // the second attempt's answer.
        Assert.Equal(2, calls);
    }

    /// <summary>
    /// Both quota tests use the same status code, so only the detail text tells the property token
    /// quota from the concurrent request limit.
    /// </summary>
    private static RpcException Exhausted(string detail) => new(new Status(StatusCode.ResourceExhausted, detail));

    /// <summary>Hands each report request to a callback, then to the stand-in client.</summary>
    private sealed class RecordingClient(BetaAnalyticsDataClient inner, Action<RunReportRequest> onReport) : BetaAnalyticsDataClient
    {
        /// <summary>
        /// Only RunReportAsync goes through the callback. onReport runs first, so a callback that
        /// throws stops the request before it reaches the inner client.
        /// </summary>
        public override Task<RunReportResponse> RunReportAsync(RunReportRequest request, CancellationToken cancellationToken = default)
        {
            onReport(request);
            return inner.RunReportAsync(request, cancellationToken);
        }
    }
}
