/*
 * Runs the GA4 data service against the test container and checks both the reports it sends and
 * how it maps their answers. Most tests wrap the client in RecordingClient, which sees each
 * RunReportRequest before it is sent and, if asked, the response after. Tests then check the
 * request's ranges, filters, ordering and metric split, or compare mapped items with the raw rows.
 * Error cases check either the failure message the service returns or the exception it lets
 * through. Two tests make the wrapped client throw ResourceExhausted to exercise quota handling.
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
    /// The service is resolved from a container built by GoogleTestServices.Create. When a test
    /// passes wrap, wrap gets a client and returns the one to use, so the test can put a
    /// RecordingClient around it and observe every report.
    /// </summary>
    private static IGoogleAnalyticsDataService DataService(Func<BetaAnalyticsDataClient, BetaAnalyticsDataClient>? wrap = null) =>
        GoogleTestServices.Create(wrap).GetRequiredService<IGoogleAnalyticsDataService>();

    /// <summary>
    /// The first number is the start and the second the end, so Range(6, 0) covers the last seven
    /// days and Range(13, 7) the week before. A null name becomes empty because generated protobuf
    /// string properties reject null.
    /// </summary>
    private static DateRange Range(int fromDaysAgo, int toDaysAgo, string? name = null) =>
        new() { StartDate = GoogleTestServices.DaysAgo(fromDaysAgo), EndDate = GoogleTestServices.DaysAgo(toDaysAgo), Name = name ?? string.Empty };

    [Fact]
    public async Task The_acquisition_overview_asks_for_every_named_range_in_each_report_and_maps_each_range_back_by_name()
    {
        var reports = new List<(RunReportRequest Request, RunReportResponse Response)>();
        // Nothing is done before sending; each request is recorded with its response after the
        // call, so the test can pair them.
        var service = DataService(client => new RecordingClient(client, _ => { }, (request, response) => reports.Add((request, response))));
        DateRange[] ranges = [Range(6, 0, "current"), Range(13, 7, "previous")];

        var overview = await service.GetTrafficAcquisitionOverviewAsync(GoogleTestServices.Request(new GetTrafficAcquisitionOverviewApiRequest { DateRanges = ranges }), CancellationToken.None);

        Assert.True(overview.IsSuccess, overview.Message);
        // The overview's metrics go out in reports of ten at most; each asks for both ranges and no dimension of its own.
        Assert.All(reports, x => Assert.Equal(ranges.Select(r => (r.Name, r.StartDate, r.EndDate)), x.Request.DateRanges.Select(r => (r.Name, r.StartDate, r.EndDate))));
        Assert.All(reports, x => Assert.Empty(x.Request.Dimensions));
        // Finds the single report whose headers include the metric and takes the row for the
        // range. With several ranges GA4 puts the range name in the first dimension value. The
        // value is read at the metric's header index: if sessions is the third header,
        // MetricValues[2] of the "current" row is used.
        string Answered(string metric, string range) => reports.Select(x => x.Response).Where(x => x.MetricHeaders.Any(h => h.Name == metric))
            .Select(x => x.Rows.Single(row => row.DimensionValues[0].Value == range).MetricValues[x.MetricHeaders.Select(h => h.Name).ToList().IndexOf(metric)].Value).Single();
        // Compared as strings because GA4 returns metric values as text.
        Assert.All(overview.Data.Items, x => Assert.Equal(
            (Answered("sessions", x.DateRangeName), Answered("newUsers", x.DateRangeName)), (x.Sessions.ToString(), x.NewUsers.ToString())));
        // Only the set of range names is checked, so the order of items is ignored.
        Assert.Equal(["current", "previous"], overview.Data.Items.Select(x => x.DateRangeName).Order());
    }

    [Fact]
    public async Task A_range_that_ends_before_it_starts_gets_the_add_ons_own_error()
    {
        // The start is today and the end six days ago, so the range ends before it starts.
        var result = await DataService().GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(0, 6), Limit = 5 }), CancellationToken.None);

        Assert.False(result.IsSuccess);
        // The service returns a failure result with its general message instead of throwing.
        Assert.Equal("An error occurred while fetching traffic sources.", result.Message);
    }

    [Fact]
    public async Task Traffic_sources_ask_for_the_stream_and_country_busiest_first_and_map_each_channel_row_and_the_total()
    {
        var reports = new List<(RunReportRequest Request, RunReportResponse Response)>();
        var service = DataService(client => new RecordingClient(client, _ => { }, (request, response) => reports.Add((request, response))));

        // Request returns a record; with copies it and sets the country to filter on.
        var result = await service.GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(27, 0), Limit = 50 }) with { CountryId = "DE" }, CancellationToken.None);

        Assert.True(result.IsSuccess, result.Message);
        var (request, response) = Assert.Single(reports);
        // Both filters sit in one AND group, stream first and then country.
        Assert.Equal([("streamId", GoogleTestServices.DataStreamId), ("countryId", "DE")],
            request.DimensionFilter!.AndGroup!.Expressions.Select(x => (x.Filter!.FieldName, x.Filter.StringFilter!.Value)));
        Assert.Equal((GoogleTestServices.DaysAgo(27), GoogleTestServices.DaysAgo(0)), (request.DateRanges.Single().StartDate, request.DateRanges.Single().EndDate));
        // Sessions descending comes first, then channel group ascending to order rows with equal
        // sessions.
        Assert.Equal([("sessions", true), ("sessionDefaultChannelGroup", false)], request.OrderBys.Select(x => (x.Metric?.MetricName ?? x.Dimension!.DimensionName, x.Desc)));
        Assert.NotEmpty(response.Rows);
        // Rows map one to one and in order: the channel comes from the first dimension value and
        // sessions from the first metric value.
        Assert.Equal(response.Rows.Select(row => (row.DimensionValues[0].Value, row.MetricValues[0].Value)),
            result.Data.Items.Select(x => (x.Channel, x.Sessions.ToString())));
        // The total comes from the response's single Totals row, not from a sum of the page's
        // rows.
        Assert.Equal(response.Totals.Single().MetricValues[0].Value, result.Data.TotalSessions.ToString());
    }

    [Theory]
    [InlineData("sessions", true)]
    [InlineData("value", false)]
    public async Task Technology_performance_is_sorted_as_asked(string sortBy, bool sortDesc)
    {
        var result = await DataService().GetTechnologyPerformanceAsync(GoogleTestServices.Request(new GetTechnologyPerformanceApiRequest
        {
            DateRange = Range(27, 0), Dimension = TechnologyPerformanceDimension.Browser, Limit = 10, SortBy = sortBy, SortDesc = sortDesc
        }), CancellationToken.None);

        Assert.True(result.IsSuccess, result.Message);
        var items = result.Data.Items.ToList();
        Assert.True(items.Count > 1);
        Assert.Equal("browser", result.Data.Dimension);
        // Sorting by sessions must give a non-increasing order; sorting by value must give ordinal
        // ascending order of the value strings.
        if (sortBy == "sessions")
            Assert.Equal(items.OrderByDescending(x => x.Sessions).Select(x => x.Sessions), items.Select(x => x.Sessions));
        else
            Assert.Equal(items.Select(x => x.Value).Order(StringComparer.Ordinal), items.Select(x => x.Value));
    }

    [Theory]
    [InlineData("Sessions", 10, 0)]
    [InlineData("sessions", 0, 0)]
    [InlineData("sessions", 10, -1)]
    public async Task Technology_performance_refuses_unknown_sorts_and_bad_paging(string sortBy, int limit, int offset)
    {
        // The three cases are a sort name that differs only in case, a limit of zero, and a
        // negative offset. Each one must be refused.
        var result = await DataService().GetTechnologyPerformanceAsync(GoogleTestServices.Request(new GetTechnologyPerformanceApiRequest
        {
            DateRange = Range(27, 0), Dimension = TechnologyPerformanceDimension.Browser, Limit = limit, Offset = offset, SortBy = sortBy
        }), CancellationToken.None);

        Assert.False(result.IsSuccess);
        Assert.Equal("An error occurred while fetching technology performance.", result.Message);
    }

    [Fact]
    public async Task Pages_of_landing_pages_join_up_and_a_long_metric_list_is_split_into_reports_of_ten()
    {
        // Records how many metrics each outgoing report carries.
        var metricCounts = new List<int>();
        var service = DataService(client => new RecordingClient(client, request => metricCounts.Add(request.Metrics.Count)));
        Task<global::Dorvatix.CMS.AiAssistant.Result<GetLandingPagePerformanceApiResults>> Page(int offset, int limit) =>
            service.GetLandingPagePerformanceAsync(GoogleTestServices.Request(new GetLandingPagePerformanceApiRequest
            {
                DateRange = Range(27, 0), Offset = offset, Limit = limit, SortBy = "sessions", SortDesc = true
            }), CancellationToken.None);

        // Two pages of two, read back to back, must give the same landing pages in the same order
        // as one page of four.
        var first = await Page(0, 2);
        var second = await Page(2, 2);
        var both = await Page(0, 4);

        Assert.True(both.IsSuccess, both.Message);
        Assert.Equal(both.Data.Items.Select(x => x.LandingPage), first.Data.Items.Concat(second.Data.Items).Select(x => x.LandingPage));
        // RowCount is the full row count of the report, so it does not depend on the page size.
        Assert.Equal(both.Data.RowCount, first.Data.RowCount);
        Assert.All(both.Data.Items, x => Assert.True(x.Sessions > 0 && x.EventCount > 0));
        // No report carries more than ten metrics.
        Assert.All(metricCounts, count => Assert.InRange(count, 1, 10));
        // Three calls produced at least six reports, so the metric list is split across more than
        // one report.
        Assert.True(metricCounts.Count >= 6);
    }

    [Fact]
    public async Task Exhausted_property_tokens_raise_the_quota_exception()
    {
        // The error is thrown before the inner client is called, so no report is ever answered.
        var service = DataService(client => new RecordingClient(client, _ => throw Exhausted("Exhausted property tokens per day quota.")));

        // Running out of daily property tokens escapes as the quota exception instead of a failure
        // result.
        await Assert.ThrowsAsync<GoogleAnalyticsPropertyQuotaExceededException>(() => service.GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(6, 0), Limit = 5 }), CancellationToken.None));
    }

    [Fact]
    public async Task A_concurrent_request_limit_is_retried_and_then_answered()
    {
        var calls = 0;
        var service = DataService(client => new RecordingClient(client, _ =>
        {
            // Only the first attempt hits the concurrency limit; later attempts go through to the
            // inner client.
            if (++calls == 1) throw Exhausted("Exhausted concurrent requests quota.");
        }));

        var result = await service.GetTrafficSourcesAsync(
            GoogleTestServices.Request(new GetTrafficSourcesApiRequest { DateRange = Range(6, 0), Limit = 5 }), CancellationToken.None);

        Assert.True(result.IsSuccess, result.Message);
        // Exactly one retry: the failed attempt plus the one that succeeds.
        Assert.Equal(2, calls);
    }

    private static RpcException Exhausted(string detail) => new(new Status(StatusCode.ResourceExhausted, detail));

    /// <summary>Hands each report request to a callback, then to the stand-in client, and its answer to the second callback.</summary>
    private sealed class RecordingClient(BetaAnalyticsDataClient inner, Action<RunReportRequest> onReport, Action<RunReportRequest, RunReportResponse>? onAnswer = null)
        : BetaAnalyticsDataClient
    {
        /// <summary>
        /// onReport runs before the inner call, so an exception thrown there stops the request from
        /// ever reaching the wrapped client.
        /// </summary>
        public override async Task<RunReportResponse> RunReportAsync(RunReportRequest request, CancellationToken cancellationToken = default)
        {
            onReport(request);
            var response = await inner.RunReportAsync(request, cancellationToken);
            onAnswer?.Invoke(request, response);
            return response;
        }
    }
}
