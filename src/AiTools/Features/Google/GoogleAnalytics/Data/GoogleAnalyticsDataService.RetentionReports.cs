/*
 * Fetches visitor retention reports from the analytics Data API and reshapes the response rows
 * into the assistant's result types, and it parses realtime breakdowns as well. Each public Get
 * method builds a cache key from the request and hands a Run delegate to ExecuteCachedReportAsync
 * along with a selector for the failure message. That delegate builds one or more RunReportRequest
 * objects, awaits RunReportAsync and passes the response to a Parse helper. The helpers find
 * metrics and dimensions by header name rather than by position, and methods that send two reports
 * merge both property quotas into the one result.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Ads.GoogleAds;
using Google.Analytics.Data.V1Beta;
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Returns only the quota, with Items left unset, when the requested dimension or any requested
    /// metric is missing from the headers. A city breakdown also needs a country column, because
    /// city names alone are ambiguous. Duplicate header names or duplicate requested metrics make
    /// ToDictionary throw ArgumentException.
    /// </summary>
    internal static GetRealtimeBreakdownApiResults ParseRealtimeBreakdown(RunRealtimeReportResponse report, GetRealtimeBreakdownApiRequest request)
    {
        // Maps header name to column index so values can be read by name regardless of the column
        // order in the response.
        var dimensionIndexes = report.DimensionHeaders
            .Select((header, index) => (header.Name, index))
            .ToDictionary(item => item.Name, item => item.index, StringComparer.Ordinal);

        var metrics = report.MetricHeaders
            .Select((header, index) => (header.Name, index))
            .ToDictionary(item => item.Name, item => item.index, StringComparer.Ordinal);

        var result = new GetRealtimeBreakdownApiResults
        {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota)
        };

        if (!dimensionIndexes.TryGetValue(request.Dimension, out var dimensionIndex) ||
            request.Metrics.Any(metric => !metrics.ContainsKey(metric)) ||
            (request.Dimension == "city" && !dimensionIndexes.ContainsKey("country")))
        {
            return result;
        }

        // A countryIndex of -1 means that no country column is read and that Country stays null on
        // each item.
        var countryIndex = request.Dimension == "city"
            ? dimensionIndexes["country"]
            : -1;

        // Example: Dimension "city", Metrics ["activeUsers"], headers [city, country] and
        // [activeUsers], row ["Paris","France"] / ["12"] gives DimensionValue "Paris", Country
        // "France" and Values {activeUsers: 12}. Rows too short for any needed index are dropped
        // rather than indexed.
        result.Items = report.Rows
            .Where(row => row.DimensionValues.Count > dimensionIndex &&
                          (countryIndex < 0 || row.DimensionValues.Count > countryIndex) &&
                          request.Metrics.All(metric => row.MetricValues.Count > metrics[metric]))
            .Where(row => !row.DimensionValues.Any(value => value.Value.StartsWith("RESERVED_", StringComparison.Ordinal)))
            .Select(row => new RealtimeBreakdownApiItem
            {
                DimensionValue = row.DimensionValues[dimensionIndex].Value,
                Country = countryIndex < 0 ? null : row.DimensionValues[countryIndex].Value,
                Values = request.Metrics.ToDictionary(
                    metric => metric,
                    metric => ParseLongMetric(row.MetricValues[metrics[metric]].Value),
                    StringComparer.Ordinal)
            })
            .ToList();

        return result;
    }

    public Task<Result<GetRetentionOverviewApiResults>> GetRetentionOverviewAsync(GetRetentionOverviewApiRequest request, CancellationToken cancellationToken = default)
    {
        // Materialises the sequence once and writes it back onto the caller's request, so the
        // emptiness check, the cache key and the report request all see the same list.
        request.DateRanges = request.DateRanges.ToList();

        // With no date range, a translated failure is returned without touching the cache or the
        // API.
        if (!request.DateRanges.Any())
            return Task.FromResult(Result<GetRetentionOverviewApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention)));

        var cacheKey = _cacheKeyHelper.CreateRetentionOverviewCacheKey(request);

        // The report lambda captures the request and only runs when ExecuteCachedReportAsync calls
        // it with a client, so building the cache key needs no API call.
        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunRetentionOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetRetentionOverviewTrendApiResults>> GetRetentionOverviewTrendAsync(GetRetentionOverviewTrendApiRequest request, CancellationToken cancellationToken = default)
    {
        var cacheKey = _cacheKeyHelper.CreateRetentionOverviewTrendCacheKey(request);

        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunRetentionOverviewTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetRetentionUserMixTrendApiResults>> GetRetentionUserMixTrendAsync(GetRetentionUserMixApiRequest request, CancellationToken cancellationToken = default)
    {
        var cacheKey = _cacheKeyHelper.CreateRetentionUserMixTrendCacheKey(request);

        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunRetentionUserMixTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetRetentionUserMixOverviewApiResults>> GetRetentionUserMixOverviewAsync(GetRetentionUserMixOverviewApiRequest request, CancellationToken cancellationToken = default)
    {
        request.DateRanges = request.DateRanges.ToList();

        if (!request.DateRanges.Any())
            return Task.FromResult(Result<GetRetentionUserMixOverviewApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention)));

        var cacheKey = _cacheKeyHelper.CreateRetentionUserMixOverviewCacheKey(request);

        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunRetentionUserMixOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetRetentionCohortApiResults>> GetRetentionCohortAsync(GetRetentionCohortApiRequest request, CancellationToken cancellationToken = default)
    {
        var cacheKey = _cacheKeyHelper.CreateRetentionCohortCacheKey(request);

        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunRetentionCohortAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRetention,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    private static async Task<GetRetentionOverviewApiResults> RunRetentionOverviewAsync(GetRetentionOverviewApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // Sends no explicit dimension, so each row is identified by its first dimension value,
        // which the parser reads as the date range name.
        RunReportRequest reportRequest = CreateReportRequest(
            request.PropertyId,
            Array.Empty<string>(),
            CreateRetentionMetrics(),
            CreateDimensionFilter(request.DataStreamId, request.CountryId),
            request.DateRanges);

        var report = await RunReportAsync(client, reportRequest, cancellationToken);
        return new GetRetentionOverviewApiResults
        {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = ParseRetentionOverviewItems(report).ToList()
        };
    }

    private static async Task<GetRetentionOverviewTrendApiResults> RunRetentionOverviewTrendAsync(GetRetentionOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // The period type picks the time dimension, and ParsePeriodRange later turns that
        // dimension's values back into date ranges.
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        RunReportRequest reportRequest = CreateReportRequest(
            request.PropertyId,
            new[] { periodDimension },
            CreateRetentionMetrics(),
            CreateDimensionFilter(request.DataStreamId, request.CountryId),
            new[] { request.DateRange });
        // Raises the row cap above the API default so that long ranges split into fine periods are
        // not cut off.
        reportRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;

        var report = await RunReportAsync(client, reportRequest, cancellationToken);
        return new GetRetentionOverviewTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(
                request.DateRange.StartDate,
                request.DateRange.EndDate,
                request.PeriodType,
                ParseRetentionOverviewTrendItems(report, request.PeriodType),
                item => item.Date,
                period => new RetentionOverviewTrendApiItem
                {
                    DateRange = period,
                    Date = period.FromDate
                })
        };
    }

    private static async Task<GetRetentionUserMixTrendApiResults> RunRetentionUserMixTrendAsync(GetRetentionUserMixApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        RunReportRequest reportRequest = CreateReportRequest(
            request.PropertyId,
            new[] { periodDimension, "newVsReturning" },
            new[]
            {
                new Metric { Name = "activeUsers" },
                new Metric { Name = "newUsers" }
            },
            CreateDimensionFilter(request.DataStreamId, request.CountryId),
            new[] { request.DateRange });
        reportRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;

        var report = await RunReportAsync(client, reportRequest, cancellationToken);
        // Total users is fetched per period on its own. Adding up the new and returning rows could
        // count twice a user who was new and later returning in the same period.
        RunReportRequest totalUsersRequest = CreateReportRequest(
            request.PropertyId,
            new[] { periodDimension },
            new[]
            {
                new Metric
                {
                    Name = "totalUsers"
                }
            },
            CreateDimensionFilter(request.DataStreamId, request.CountryId),
            new[] { request.DateRange });
        totalUsersRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;

        var totalUsersReport = await RunReportAsync(client, totalUsersRequest, cancellationToken);
        // Keys the totals by the raw period dimension value, which must match the period strings
        // in the first report for ParseRetentionUserMixItems to pair them up.
        var totalUsersByPeriod = totalUsersReport.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .ToDictionary(
                row => row.DimensionValues[0].Value,
                row => ParseIntMetric(row.MetricValues[0].Value),
                StringComparer.Ordinal);

        return new GetRetentionUserMixTrendApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                ToPropertyQuota(report.PropertyQuota),
                ToPropertyQuota(totalUsersReport.PropertyQuota)),
            Items = ParseRetentionUserMixItems(report, request.PeriodType, totalUsersByPeriod).ToList()
        };
    }

    private static async Task<GetRetentionUserMixOverviewApiResults> RunRetentionUserMixOverviewAsync(GetRetentionUserMixOverviewApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        RunReportRequest reportRequest = CreateReportRequest(
            request.PropertyId,
            new[] { "newVsReturning" },
            new[]
            {
                new Metric { Name = "activeUsers" },
                new Metric { Name = "newUsers" }
            },
            CreateDimensionFilter(request.DataStreamId, request.CountryId),
            request.DateRanges);

        var report = await RunReportAsync(client, reportRequest, cancellationToken);

        // Sends no dimensions, so the first dimension value of each totals row is treated as the
        // date range name and matched to the groups in ParseRetentionUserMixOverviewItems.
        RunReportRequest totalUsersRequest = CreateReportRequest(
            request.PropertyId,
            Array.Empty<string>(),
            new[]
            {
                new Metric
                {
                    Name = "totalUsers"
                }
            },
            CreateDimensionFilter(request.DataStreamId, request.CountryId),
            request.DateRanges);

        var totalUsersReport = await RunReportAsync(client, totalUsersRequest, cancellationToken);
        var totalUsersByDateRange = totalUsersReport.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .ToDictionary(
                row => row.DimensionValues[0].Value,
                row => ParseIntMetric(row.MetricValues[0].Value),
                StringComparer.Ordinal);

        return new GetRetentionUserMixOverviewApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                ToPropertyQuota(report.PropertyQuota),
                ToPropertyQuota(totalUsersReport.PropertyQuota)),
            Items = ParseRetentionUserMixOverviewItems(report, totalUsersByDateRange).ToList()
        };
    }

    private static async Task<GetRetentionCohortApiResults> RunRetentionCohortAsync(GetRetentionCohortApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var periodDimension = GetCohortDimension(request.PeriodType);
        // Cohorts are materialised once because they feed both the lookup of display ranges and
        // the CohortSpec.
        var cohorts = CreateCohorts(request.CurrentDateRange, request.PeriodType).ToList();
        // Maps each cohort name to its parsed start and end dates so that parsed rows can be
        // labelled with real dates rather than the cohort name.
        var cohortDateRanges = cohorts.ToDictionary(
            cohort => cohort.Name,
            cohort => new Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.DateRange(
                GoogleAnalyticsDateTimeHelper.ParseInputDate(cohort.DateRange.StartDate),
                GoogleAnalyticsDateTimeHelper.ParseInputDate(cohort.DateRange.EndDate)),
            StringComparer.Ordinal);
        // Sets no top-level date ranges, because in a cohort request each cohort carries its own
        // range. Offsets run from 0 to EndOffset in the chosen granularity.
        RunReportRequest reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            CohortSpec = new CohortSpec
            {
                Cohorts = { cohorts },
                CohortsRange = new CohortsRange
                {
                    Granularity = GetCohortGranularity(request.PeriodType),
                    StartOffset = 0,
                    EndOffset = request.EndOffset
                }
            },
            Dimensions =
            {
                new Dimension { Name = "cohort" },
                new Dimension { Name = periodDimension }
            },
            Metrics =
            {
                new Metric
                {
                    Name = "cohortActiveUsers"
                },
                new Metric
                {
                    Name = "cohortTotalUsers"
                }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };

        var report = await RunReportAsync(client, reportRequest, cancellationToken);
        return new GetRetentionCohortApiResults
        {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            Items = ParseRetentionCohortItems(report, cohortDateRanges).ToList()
        };
    }

    internal static Metric[] CreateRetentionMetrics()
    {
        // Three rolling active-user windows come first, followed by the shared traffic metrics.
        // Parsers read these by header name, so the order only sets the column order of the
        // report.
        return new[]
        {
            new Metric { Name = "active1DayUsers" },
            new Metric { Name = "active7DayUsers" },
            new Metric { Name = "active28DayUsers" }
        }
        .Concat(CreateTrafficPerformanceMetrics())
        .ToArray();
    }

    private static IEnumerable<RetentionOverviewApiItem> ParseRetentionOverviewItems(RunReportResponse report)
    {
        // Passes every metric header name so that PopulateRetentionMetrics can read each value by
        // name. Rows missing dimensions or metrics are skipped.
        return report.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .Select(row => PopulateRetentionMetrics(
                new RetentionOverviewApiItem
                {
                    DateRangeName = row.DimensionValues[0].Value
                },
                row,
                report.MetricHeaders.Select(header => header.Name).ToList()))
            .ToList();
    }

    private static IEnumerable<RetentionOverviewTrendApiItem> ParseRetentionOverviewTrendItems(RunReportResponse report, GscPeriodType periodType)
    {
        return report.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .Select(row =>
            {
                // Turns the raw period value into a date range for the requested period type, and
                // its FromDate also serves as the item's Date.
                var period = GoogleAnalyticsPeriodHelper.ParsePeriodRange(row.DimensionValues[0].Value, periodType);
                return PopulateRetentionMetrics(
                    new RetentionOverviewTrendApiItem
                    {
                        DateRange = period,
                        Date = period.FromDate
                    },
                    row,
                    report.MetricHeaders.Select(header => header.Name).ToList());
            })
            .OrderBy(x => x.DateRange.FromDate)
            .ToList();
    }

    private static IEnumerable<RetentionUserMixApiItem> ParseRetentionUserMixOverviewItems(RunReportResponse report, IReadOnlyDictionary<string, int> totalUsersByDateRange)
    {
        var dimensionIndexes = CreateRetentionDimensionIndexes(report);
        var metricNames = report.MetricHeaders.Select(header => header.Name).ToList();

        // Groups the new and returning rows of each date range into a single item. For example,
        // rows (date_range_0, new) and (date_range_0, returning) become one item for date_range_0.
        return report.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .GroupBy(row => GetDimensionValue(row, dimensionIndexes, DateRangeDimensionName))
            .Select(group => CreateRetentionUserMixItem(
                group,
                group.Key,
                default,
                dimensionIndexes,
                metricNames,
                totalUsersByDateRange.GetValueOrDefault(group.Key)));
    }
}
