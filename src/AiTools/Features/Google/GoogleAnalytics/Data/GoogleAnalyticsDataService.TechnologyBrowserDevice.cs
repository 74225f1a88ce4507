/*
 * Builds browser and device technology reports and the traffic-acquisition entry points for the
 * analytics data service, turning Analytics Data API report rows into typed result items. Each
 * public method checks its input, builds a cache key and hands a report-running delegate and a
 * failure message to ExecuteCachedReportAsync, so the private Run methods run only when the shared
 * cache has no entry. The Run methods build a RunReportRequest, send it through RunReportAsync and
 * map the response rows. Device metrics are read by position, so the metric order of the request
 * that produced the rows must match the indexes used in CreateTechnologyDeviceMetrics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    private static async Task<GetTechnologyBrowserOverviewTrendApiResults> GetTechnologyBrowserOverviewTrendAsync(GetTechnologyBrowserOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // The period dimension is the first report dimension, so it sits at index 0 of each row
        // and the browser sits at index 1.
        string periodDimension   = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        var    browserMetrics    = CreateTrafficPerformanceMetrics();
        RunReportRequest reportRequest = new()
        {
            Property        = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = periodDimension },
                new Dimension { Name = "browser" },
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges   = { request.DateRange },
            Metrics      = { browserMetrics },
            Limit        = GoogleAnalyticsConstants.ReportLimits.MaxReportRows,
        };
        // Rows come back ordered by period and then by browser name.
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("browser"));

        RunReportResponse  response     = await RunReportAsync(client, reportRequest, cancellationToken);
        // Browser names keep first-seen order and need only one metric value. A browser whose rows
        // lack the full metric set still gets a column, filled with an empty item below.
        List<string>       browserNames = response.Rows.Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0).Select(row => row.DimensionValues[1].Value).Distinct(StringComparer.Ordinal).ToList();
        // Rows are keyed by browser and by the period start date from GetTrendStartDate. That date
        // must equal period.FromDate from CreatePeriodRanges, or the lookup below misses and falls
        // back to an empty item.
        var                metricsByBrowserAndPeriod = response.Rows
                                                               .Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count >= browserMetrics.Length)
                                                               .GroupBy(row => (Browser: row.DimensionValues[1].Value, DateRangeDate: GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType)))
                                                               .ToDictionary(group => group.Key, group => CreateTechnologyBrowserMetrics(group, null, browserMetrics.Length).Single());

        // One item is built for each period in the requested range, even a period with no rows,
        // and each item lists every browser in the same order. For example, with Chrome and Safari
        // seen overall but no Safari row in week 2, week 2 gets a Safari item whose metrics keep
        // their default values.
        return new GetTechnologyBrowserOverviewTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items =
            [
                ..GoogleAnalyticsPeriodHelper.CreatePeriodRanges(request.DateRange.StartDate, request.DateRange.EndDate, request.PeriodType)
                                             .Select(period => new TechnologyBrowserOverviewTrendApiItem
                                              {
                                                  DateRange = period,
                                                  Date      = period.FromDate,
                                                  Browsers =
                                                  [
                                                      ..browserNames.Select(browser => metricsByBrowserAndPeriod.GetValueOrDefault((browser, period.FromDate)) ?? new TechnologyBrowserMetricsApiItem
                                                       {
                                                           Browser = browser,
                                                       }),
                                                  ],
                                              }),
            ],
        };
    }

    /// <summary>
    /// Maps report rows to browser metric items. With a date range name, only rows whose last
    /// dimension equals that name are kept, and the browser is read from dimension 0. Without one,
    /// every row is kept and the browser is read from dimension 1, after the period. A null row
    /// sequence gives an empty result.
    /// </summary>
    private static IEnumerable<TechnologyBrowserMetricsApiItem> CreateTechnologyBrowserMetrics(IEnumerable<Row>? rows, string? dateRangeName, int metricCount)
    {
        int dimensionIndex = dateRangeName is null ? 1 : 0;
        // Rows with too few dimensions or fewer metric values than metricCount are dropped, so
        // PopulateTrafficOverviewMetrics never reads past the end.
        return rows?.Where(row => row.DimensionValues.Count > dimensionIndex && row.MetricValues.Count >= metricCount)
                    .Where(row => dateRangeName is null || string.Equals(row.DimensionValues[^1].Value, dateRangeName, StringComparison.Ordinal))
                    .Select(row =>
                     {
                         var item = new TechnologyBrowserMetricsApiItem
                         {
                             Browser = row.DimensionValues[dimensionIndex].Value,
                         };
                         PopulateTrafficOverviewMetrics(item, row);
                         return item;
                     }) ?? [];
    }

    /// <summary>
    /// Adds up one integer metric over every row that matches the dimension value. For example, two
    /// "mobile" rows with 10 and 5 sessions give 15.
    /// </summary>
    private static int GetIntMetricByDimensionValue(IEnumerable<Row>? rows, string? dateRangeName, string dimensionValue, int metricIndex)
    {
        return GetRowsByDimensionValue(rows, dateRangeName, dimensionValue, metricIndex).Sum(row => ParseIntMetric(row.MetricValues[metricIndex].Value));
    }

    /// <summary>
    /// Takes the value from the first matching row only, because rates and averages cannot be added
    /// across rows. With no match the result is 0.
    /// </summary>
    private static decimal GetDecimalMetricByDimensionValue(IEnumerable<Row>? rows, string? dateRangeName, string dimensionValue, int metricIndex)
    {
        return GetRowsByDimensionValue(rows, dateRangeName, dimensionValue, metricIndex).Select(row => ParseDecimalMetric(row.MetricValues[metricIndex].Value))
                                                                                        .FirstOrDefault();
    }

    /// <summary>
    /// Selects rows for one dimension value, such as a device category, at dimension 0 when a date
    /// range name is given and at dimension 1 when it is not. The value match ignores case, while
    /// the date range name match is exact. Rows too short to hold metricIndex are skipped, and null
    /// input gives an empty sequence.
    /// </summary>
    private static IEnumerable<Row> GetRowsByDimensionValue(IEnumerable<Row>? rows, string? dateRangeName, string dimensionValue, int metricIndex)
    {
        int dimensionIndex = dateRangeName is null ? 1 : 0;
        return rows?.Where(row => row.DimensionValues.Count > dimensionIndex && row.MetricValues.Count > metricIndex)
                    .Where(row => string.Equals(row.DimensionValues[^1].Value, dateRangeName, StringComparison.Ordinal) || dateRangeName is null)
                    .Where(row => string.Equals(row.DimensionValues[dimensionIndex].Value, dimensionValue, StringComparison.OrdinalIgnoreCase))
               ?? [];
    }

    /// <summary>
    /// Lists every category in DeviceCategories.All, so a category with no rows still appears with
    /// zero metrics. A null date range name becomes an empty string.
    /// </summary>
    private static TechnologyDeviceOverviewApiItem CreateTechnologyDeviceOverviewItem(IEnumerable<Row>? rows, string? dateRangeName)
    {
        return new TechnologyDeviceOverviewApiItem
        {
            DateRangeName = dateRangeName ?? string.Empty,
            Devices       =
            [
                ..GoogleAnalyticsConstants.DeviceCategories.All.Select(deviceCategory => CreateTechnologyDeviceMetrics(rows, dateRangeName, deviceCategory)),
            ],
        };
    }

    /// <summary>
    /// Builds one trend point for a date, with the range from GetTrendDateRange. It passes a null
    /// date range name, so the category is read from dimension 1 and the rows given must belong to
    /// that date only.
    /// </summary>
    private static TechnologyDeviceOverviewTrendApiItem CreateTechnologyDeviceOverviewTrendItem(IEnumerable<Row>? rows, DateTime date, GscPeriodType periodType)
    {
        return new TechnologyDeviceOverviewTrendApiItem
        {
            DateRange = GetTrendDateRange(date, periodType),
            Date      = date,
            Devices =
            [
                ..GoogleAnalyticsConstants.DeviceCategories.All.Select(deviceCategory => CreateTechnologyDeviceMetrics(rows, null, deviceCategory)),
            ],
        };
    }

    /// <summary>
    /// Each index is the metric's position in the report request, from 0 to 16. Counts go through
    /// GetIntMetricByDimensionValue and are summed, while rates, averages and revenue take the
    /// first matching row. If the request's metric order changes, these indexes must change with
    /// it.
    /// </summary>
    private static TechnologyDeviceMetricsApiItem CreateTechnologyDeviceMetrics(IEnumerable<Row>? rows, string? dateRangeName, string deviceCategory)
    {
        return new TechnologyDeviceMetricsApiItem
        {
            DeviceCategory                  = deviceCategory,
            Sessions                        = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 0),
            TotalUsers                      = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 1),
            ActiveUsers                     = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 2),
            EngagedSessions                 = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 3),
            SessionKeyEventRate             = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 4),
            AverageSessionDuration          = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 5),
            AverageEngagementTimePerSession = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 6),
            BounceRate                      = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 7),
            NewUsers                        = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 8),
            KeyEvents                       = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 9),
            PurchaseRevenue                 = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 10),
            TotalRevenue                    = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 11),
            EngagementRate                  = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 12),
            EventCount                      = GetIntMetricByDimensionValue(rows, dateRangeName, deviceCategory, 13),
            EventCountPerUser               = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 14),
            UserKeyEventRate                = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 15),
            EventValue                      = GetDecimalMetricByDimensionValue(rows, dateRangeName, deviceCategory, 16),
        };
    }

    public async Task<Result<GetTrafficAcquisitionOverviewApiResults>> GetTrafficAcquisitionOverviewAsync(GetTrafficAcquisitionOverviewApiRequest request, CancellationToken cancellationToken = default)
    {
        // Copies the date ranges into a new collection once, so the emptiness check, the cache key
        // and the report request all see the same items.
        request.DateRanges = [..request.DateRanges];
        if (!request.DateRanges.Any())
        {
            // An empty date range list fails here, before any cache lookup or API call.
            return Result<GetTrafficAcquisitionOverviewApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition));
        }

        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionOverviewCacheKey(request);

        // The last argument, 86400, is the cache lifetime (24 × 60 × 60 seconds). The message
        // selector is passed unevaluated and is used only when the report fails.
        return await ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunTrafficAcquisitionOverviewAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetTrafficAcquisitionOverviewTrendApiResults>> GetTrafficAcquisitionOverviewTrendAsync(GetTrafficAcquisitionOverviewTrendApiRequest request, CancellationToken cancellationToken = default)
    {
        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionOverviewTrendCacheKey(request);

        return ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunTrafficAcquisitionOverviewTrendAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetTrafficTimeDistributionApiResults>> GetTrafficTimeDistributionAsync(GetTrafficTimeDistributionApiRequest request, CancellationToken cancellationToken = default)
    {
        // A metric outside TrafficTimeDistributionMetricFields is rejected at once with a
        // completed task, so no cache key is built and no report runs.
        if (!GoogleAnalyticsConstants.Metrics.TrafficTimeDistributionMetricFields.Contains(request.Metric))
        {
            return Task.FromResult(Result<GetTrafficTimeDistributionApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition)));
        }

        string cacheKey = _cacheKeyHelper.CreateTrafficTimeDistributionCacheKey(request);

        return ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunTrafficTimeDistributionAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetTrafficAcquisitionChannelOverviewTrendApiResults>> GetTrafficAcquisitionChannelOverviewTrendAsync(GetTrafficAcquisitionChannelOverviewTrendApiRequest request, CancellationToken cancellationToken = default)
    {
        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionChannelOverviewTrendCacheKey(request);

        return ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunChannelOverviewTrendAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetTrafficAcquisitionSourceMediumOverviewTrendApiResults>> GetTrafficAcquisitionSourceMediumOverviewTrendAsync(GetTrafficAcquisitionSourceMediumOverviewTrendApiRequest request, CancellationToken cancellationToken = default)
    {
        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionSourceMediumOverviewTrendCacheKey(request);

        return ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunSourceMediumOverviewTrendAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetTrafficAcquisitionChannelPerformanceApiResults>> GetTrafficAcquisitionChannelPerformanceAsync(GetTrafficAcquisitionChannelPerformanceApiRequest request, CancellationToken cancellationToken = default)
    {
        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionChannelPerformanceCacheKey(request);

        return ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunChannelPerformanceAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetTrafficAcquisitionSourceMediumPerformanceApiResults>> GetTrafficAcquisitionSourceMediumPerformanceAsync(GetTrafficAcquisitionSourceMediumPerformanceApiRequest request, CancellationToken cancellationToken = default)
    {
        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionSourceMediumPerformanceCacheKey(request);

        return ExecuteCachedReportAsync(request, cacheKey, (client, token) => RunSourceMediumPerformanceAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTrafficAcquisitionSourceMediumDistributionApiResults>> GetTrafficAcquisitionSourceMediumDistributionAsync(GetTrafficAcquisitionSourceMediumDistributionApiRequest request, CancellationToken cancellationToken = default)
    {
        // A limit of zero or less fails before the cache key is built.
        if (request.Limit <= 0)
        {
            return Result<GetTrafficAcquisitionSourceMediumDistributionApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition));
        }

        string cacheKey = _cacheKeyHelper.CreateTrafficAcquisitionSourceMediumDistributionCacheKey(request);

        return await ExecuteCachedReportAsync(request, cacheKey, (client, token) => GetTrafficAcquisitionSourceMediumDistributionAsync(request, client, token), () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTrafficAcquisition, cancellationToken, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// Requests no dimensions, so each returned row is a total for one date range, filtered by data
    /// stream, country and channel group.
    /// </summary>
    private static async Task<GetTrafficAcquisitionOverviewApiResults> RunTrafficAcquisitionOverviewAsync(GetTrafficAcquisitionOverviewApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        Metric[] metrics = CreateTrafficPerformanceMetrics();

        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId, [], metrics, CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, request.ChannelGroup), request.DateRanges);

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);

        // When the response has no metadata, the currency code is an empty string.
        return new GetTrafficAcquisitionOverviewApiResults
        {
            PropertyQuota  = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode   = response.Metadata?.CurrencyCode ?? string.Empty,
            Items          = ParseOverviewItems(response),
        };
    }

    /// <summary>
    /// Runs two reports. The first ranks channel groups by the chosen metric and keeps at most
    /// request.Limit of them. The second fetches that metric for each kept channel and period. If
    /// the first report finds no channels, the method returns early and the second call is skipped.
    /// </summary>
    private static async Task<GetTrafficAcquisitionChannelOverviewTrendApiResults> RunChannelOverviewTrendAsync(GetTrafficAcquisitionChannelOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // No channel group filter is applied here, so every channel can compete in the ranking.
        FilterExpression baseFilter   = CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, null);
        Metric            selectedMetric = CreateTrafficPerformanceMetric(request.Metric);

        RunReportRequest topChannelRequest = CreateReportRequest(request.PropertyId, ["sessionDefaultChannelGroup"], [selectedMetric], baseFilter, [request.DateRange]);
        topChannelRequest.Limit = request.Limit;
        // Rows are ordered by the selected metric first, and channel name breaks ties, so channels
        // with equal values keep a stable order.
        topChannelRequest.OrderBys.Add(CreateMetricOrderBy(request.Metric, true));
        topChannelRequest.OrderBys.Add(CreateDimensionOrderBy("sessionDefaultChannelGroup"));

        RunReportResponse topChannelResponse = await RunReportAsync(client, topChannelRequest, cancellationToken);
        // Channel names are de-duplicated ignoring case and keep the ranking order of the first
        // report.
        var channelGroups = topChannelResponse.Rows
                                              .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                                              .Select(row => row.DimensionValues[0].Value)
                                              .Distinct(StringComparer.OrdinalIgnoreCase)
                                              .ToList();
        if (channelGroups.Count == 0)
        {
            // The early result carries only the first call's quota and currency, because no second
            // call was made.
            return new GetTrafficAcquisitionChannelOverviewTrendApiResults
            {
                PropertyQuota  = ToPropertyQuota(topChannelResponse.PropertyQuota),
                CurrencyCode   = topChannelResponse.Metadata?.CurrencyCode ?? string.Empty,
                Items          = [],
            };
        }

        // Limits the trend query to the ranked channels on top of the data stream and country
        // filter.
        FilterExpression filter = CombineDimensionFilters(baseFilter, CreateChannelGroupFilter(channelGroups))!;
        string periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId, ["sessionDefaultChannelGroup", periodDimension], [selectedMetric], filter, [request.DateRange]);
        // The limit is raised to 250000 so that all channel and period combinations fit in one
        // response.
        reportRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionDefaultChannelGroup"));
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);

        // The quota merges both calls. The currency code is taken from the second response, then
        // from the first, then falls back to an empty string. The ranked channel list is passed so
        // the parser works from the channels chosen in the first query.
        return new GetTrafficAcquisitionChannelOverviewTrendApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge([ToPropertyQuota(topChannelResponse.PropertyQuota), ToPropertyQuota(response.PropertyQuota)]),
            CurrencyCode  = response.Metadata?.CurrencyCode ?? topChannelResponse.Metadata?.CurrencyCode ?? string.Empty,
            Items         = ParseChannelTrendItems(response, request.PeriodType, request.DateRange, channelGroups),
        };
    }
}
