/*
 * Builds geographic report queries for one analytics property and maps the responses into the
 * result types the assistant uses. Each method fills in a RunReportRequest, or a batch of them,
 * with the property, date range, dimensions, metrics, filters and ordering. It sends the request
 * through GoogleAnalyticsPropertyThrottle.RunAsync or RunReportAsync with the caller's client and
 * cancellation token. Totals, rows and quota are then converted with ParseIntMetric,
 * ParseDecimalMetric and ToPropertyQuota. No state is kept between calls, so the methods can be
 * called in any order.
 */
using Google.Analytics.Data.V1Beta;
using Google.Protobuf.Collections;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Counts how many distinct locations exist at four levels in one batch call. Each report's
    /// RowCount is taken as the number of distinct dimension combinations at that level.
    /// </summary>
    public async Task<GetGeographicCoverageApiResults> GetGeographicCoverageAsync(
        GetGeographicCoverageApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The position of each grouping fixes how its report is read below: index 0 gives
        // continents, 1 countries, 2 regions and 3 cities. Reordering these entries swaps the
        // totals. Regions are grouped with their country, so the same region name under two
        // countries counts as two rows.
        string[][] groupedDimensions =
        {
            ["continent"],
            ["country"],
            ["country", "region"],
            ["cityId"]
        };

        var batchRequest = new BatchRunReportsRequest
        {
            Property = ToProperty(request.PropertyId)
        };

        // Requests are added in groupedDimensions order, and the indexed reads of response.Reports
        // depend on the reports coming back in that same order.
        batchRequest.Requests.AddRange(groupedDimensions.Select(dimensions =>
            CreateGeographicCoverageReportRequest(request, dimensions)));

        // The call is keyed on the property resource name and gets the token from the throttle.
        // Calls for one property are therefore run through the throttle together, not straight
        // against the client.
        var response = await GoogleAnalyticsPropertyThrottle.RunAsync(
                batchRequest.Property,
                token => client.BatchRunReportsAsync(batchRequest, token),
                cancellationToken)
            .ConfigureAwait(false);

        var reports = response.Reports;
        // Currency and the session total come only from the continent report; the other three
        // reports add nothing but their row counts.
        var referenceReport = reports[0];

        return new GetGeographicCoverageApiResults
        {
            PropertyQuota = ToPropertyQuota(MergePropertyQuotas(reports)),
            CurrencyCode = referenceReport.Metadata?.CurrencyCode ?? string.Empty,
            TotalSessions = ParseIntMetric(referenceReport.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            TotalContinents = reports[0].RowCount,
            TotalCountries = reports[1].RowCount,
            TotalRegions = reports[2].RowCount,
            TotalCities = reports[3].RowCount
        };
    }

    /// <summary>
    /// Ranks locations at the requested level by one requested metric and returns every row
    /// together with the metric's overall total.
    /// </summary>
    public async Task<GetGeographicDistributionApiResults> GetGeographicDistributionAsync(
        GetGeographicDistributionApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var runReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = request.Level }
            },
            DimensionFilter = CreateGeographicDistributionFilter(request),
            DateRanges =
            {
                request.DateRange
            },
            Metrics =
            {
                new Metric { Name = request.Metric }
            },
            MetricAggregations =
            {
                MetricAggregation.Total
            },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };

        // Largest values come first. Ties are ordered by location name ascending: two countries
        // with 10 sessions each appear alphabetically.
        runReportRequest.OrderBys.Add(CreateMetricOrderBy(request.Metric, desc: true));
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy(request.Level, desc: false));

        var response = await RunReportAsync(client, runReportRequest, cancellationToken)
            .ConfigureAwait(false);

        return new GetGeographicDistributionApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Level = request.Level,
            Metric = request.Metric,
            Total = ParseDecimalMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new GeographicDistributionApiItem
                {
                    Location = row.DimensionValues[0].Value,
                    Value = ParseDecimalMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Splits the sessions of one location scope by default channel group, largest channel first,
    /// and returns the scope's session total.
    /// </summary>
    public async Task<GetGeographicLocationAcquisitionMixApiResults> GetGeographicLocationAcquisitionMixAsync(
        GetGeographicLocationAcquisitionMixApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var runReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "sessionDefaultChannelGroup" }
            },
            DimensionFilter = CreateGeographicScopeFilter(
                request.DataStreamId,
                request.CountryId,
                request.LocationScopeLevel,
                request.LocationScopeValue,
                request.LocationScopePath),
            DateRanges =
            {
                request.DateRange
            },
            Metrics =
            {
                new Metric { Name = "sessions" }
            },
            MetricAggregations =
            {
                MetricAggregation.Total
            },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };

        // Channels with equal sessions are ordered by channel name, which keeps the output the
        // same from one run to the next.
        runReportRequest.OrderBys.Add(CreateMetricOrderBy("sessions", desc: true));
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionDefaultChannelGroup", desc: false));

        var response = await RunReportAsync(client, runReportRequest, cancellationToken)
            .ConfigureAwait(false);

        return new GetGeographicLocationAcquisitionMixApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new GeographicLocationAcquisitionMixApiItem
                {
                    ChannelGroup = row.DimensionValues[0].Value,
                    Sessions = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Splits active users within one location scope by device category, largest first, and returns
    /// the scope's active-user total.
    /// </summary>
    public async Task<GetGeographicLocationDevicePerformanceApiResults> GetGeographicLocationDevicePerformanceAsync(
        GetGeographicLocationDevicePerformanceApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var runReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "deviceCategory" }
            },
            DimensionFilter = CreateGeographicScopeFilter(
                request.DataStreamId,
                request.CountryId,
                request.LocationScopeLevel,
                request.LocationScopeValue,
                request.LocationScopePath),
            DateRanges =
            {
                request.DateRange
            },
            Metrics =
            {
                new Metric { Name = "activeUsers" }
            },
            MetricAggregations =
            {
                MetricAggregation.Total
            },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };

        runReportRequest.OrderBys.Add(CreateMetricOrderBy("activeUsers", desc: true));
        runReportRequest.OrderBys.Add(CreateDimensionOrderBy("deviceCategory", desc: false));

        var response = await RunReportAsync(client, runReportRequest, cancellationToken)
            .ConfigureAwait(false);

        return new GetGeographicLocationDevicePerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            TotalActiveUsers = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new GeographicLocationDevicePerformanceApiItem
                {
                    DeviceCategory = row.DimensionValues[0].Value,
                    ActiveUsers = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Returns one page of locations at the requested level with the traffic performance metrics.
    /// Sorting is chosen by the caller, and RowCount is returned so the caller can page through the
    /// results.
    /// </summary>
    public async Task<GetGeographicLocationPerformanceApiResults> GetGeographicLocationPerformanceAsync(
        GetGeographicLocationPerformanceApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The same metric list is sent here and read back by PopulateTrafficPerformanceMetrics.
        // Each row's metric values are read by position in this list, so it must be used for both.
        var metrics = CreateTrafficPerformanceMetrics();

        var runReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = request.Level }
            },
            DimensionFilter = CreateGeographicLocationFilter(request),
            DateRanges =
            {
                request.DateRange
            },
            Metrics =
            {
                metrics
            },
            MetricAggregations =
            {
                MetricAggregation.Total
            },
            Limit = request.Limit,
            Offset = request.Offset
        };

        // The caller's sort column becomes the primary ordering.
        runReportRequest.OrderBys.Add(CreateGeographicLocationOrderBy(request));

        // When the sort column is a metric, the location name is added as a tie-breaker in the
        // same direction, so equal values keep a fixed order across pages. For example, SortBy
        // "sessions" with SortDesc true orders by sessions descending, then by location
        // descending. When the sort column is already the location, a second identical ordering
        // would add nothing.
        if (!string.Equals(request.SortBy, request.Level, StringComparison.Ordinal))
        {
            runReportRequest.OrderBys.Add(CreateDimensionOrderBy(request.Level, request.SortDesc));
        }

        var response = await RunReportAsync(client, runReportRequest, cancellationToken)
            .ConfigureAwait(false);

        return new GetGeographicLocationPerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            RowCount = response.RowCount,
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0)
                .Select(row =>
                {
                    var item = new GeographicLocationPerformanceApiItem
                    {
                        Location = row.DimensionValues[0].Value,
                    };

                    PopulateTrafficPerformanceMetrics(item, row);

                    return item;
                })
                .ToList()
        };
    }
}
