/*
 * Serves the demographic part of the GA4 dashboard: overview with a previous/current comparison,
 * trend points, distribution shares and performance rows. Every public method follows the same
 * order. It passes the feature gate, loads the site mapping, turns the requested period into GA4
 * date ranges, calls the analytics data service, then maps the result into response models. A
 * failed or empty site mapping or service result ends the call early with an unsuccessful response
 * that carries that result's message. Percentages are computed here from totals in the service
 * result rather than read from GA4.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Provides BFF dashboard operations for GA4 demographic reporting.
/// </summary>
internal class DemographicDashboardService : SeoDashboardServiceBase, IDemographicDashboardService
{
    /// <summary>
    /// Analytics data client used by all four reports; the site mapping lookup, date range
    /// resolution and feature gate come from the base class.
    /// </summary>
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DemographicDashboardService"/> class.
    /// </summary>
    public DemographicDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options) : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options)
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
    }

    /// <summary>
    /// Gets demographic overview metrics and period comparison.
    /// </summary>
    public async Task<GetDemographicOverviewResponse> GetDemographicOverviewAsync(
        GetDemographicOverviewInput input,
        CancellationToken cancellationToken = default)
    {
        // The feature gate runs before the site mapping is loaded, so no report reaches GA4
        // without passing it first.
        await EnsureTrafficInsightsFeatureAsync();

        // Reading Value requires SiteMappingId to be set; a null here throws
        // InvalidOperationException instead of producing a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        // A failed lookup, or a successful one with no mapping, returns the lookup's message and
        // stops before any date ranges are resolved.
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return OverviewFailure(siteMappingResult.Message);
        }

        // Both ranges are kept here because the overview compares the current period with the one
        // before it; the other reports discard the previous range.
        var (previousDateRange, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // One GA4 request carries both ranges, named "previous" and "current", and the returned
        // items carry those names back so they can be told apart below.
        var overviewTask = _googleAnalyticsDataService.GetDemographicOverviewAsync(
            CreatePropertyRequest(
                siteMappingResult.Data,
                [
                    CreateNamedDateRange(previousDateRange.FromDate, previousDateRange.ToDate, "previous"),
                    CreateNamedDateRange(currentDateRange.FromDate, currentDateRange.ToDate, "current")
                ]),
            cancellationToken);

        // The trend covers only the current range, bucketed by the period type derived from the
        // input period.
        var trendTask = _googleAnalyticsDataService.GetDemographicOverviewTrendAsync(
            CreateOverviewTrendRequest(
                siteMappingResult.Data,
                currentDateRange,
                input.Period.GetPeriodType()),
            cancellationToken);

        // Both requests run at the same time; after WhenAll the two awaits below only read
        // completed results, and a faulted task rethrows its exception here.
        await Task.WhenAll(overviewTask, trendTask);

        var result = await overviewTask;
        var trendResult = await trendTask;
        // The overview result is checked first, so when both calls fail the overview's message is
        // the one returned.
        if (result.IsFailure || result.Data == null)
        {
            return OverviewFailure(result.Message);
        }

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return OverviewFailure(trendResult.Message);
        }

        // The quota in the response combines the quota information of both calls. Current and
        // Previous are picked by exact ordinal match on the range name; if GA4 returned no item
        // for a name, FirstOrDefault yields null and that null is handed to the mapper.
        return new GetDemographicOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(result.Data, trendResult.Data),
            Data = new DemographicOverviewModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Current = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "current", StringComparison.Ordinal))),
                Previous = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal))),
                Trend = trendResult.Data.Items.Select(item =>
                {
                    // The mapper fills the shared overview metrics; the range label and date are
                    // copied onto each trend point afterwards.
                    var trendItem = TrafficOverviewMetricsModelMapper.Populate(new DemographicOverviewTrendItemModel(), item);
                    trendItem.DateRange = item.DateRange;
                    trendItem.Date = item.Date;
                    return trendItem;
                }).ToList()
            }
        };
    }

    /// <summary>
    /// Gets demographic trend points for the selected dimension and metric.
    /// </summary>
    public async Task<GetDemographicTrendResponse> GetDemographicTrendAsync(
        GetDemographicTrendInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        // Same non-null precondition on SiteMappingId as the overview.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return TrendFailure(siteMappingResult.Message);
        }

        // Only the current range is requested; the previous range from the same period calculation
        // is discarded.
        var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetDemographicTrendAsync(
            CreateTrendRequest(siteMappingResult.Data, currentDateRange, input),
            cancellationToken);
        // Failure or missing data from GA4 is returned with the service's message.
        if (result.IsFailure || result.Data == null)
        {
            return TrendFailure(result.Message);
        }

        // With a single GA4 call, its quota is passed through unchanged and each trend point is
        // copied field by field.
        return new GetDemographicTrendResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new DemographicTrendModel
            {
                Dimension = result.Data.Dimension,
                Metric = result.Data.Metric,
                PeriodType = result.Data.PeriodType,
                Items = result.Data.Items.Select(item => new DemographicTrendItemModel
                {
                    DateRange = item.DateRange,
                    Date = item.Date,
                    DimensionValue = item.DimensionValue,
                    Value = item.Value
                }).ToList()
            }
        };
    }

    /// <summary>
    /// Gets demographic distribution for the selected dimension and metric.
    /// </summary>
    public async Task<GetDemographicDistributionResponse> GetDemographicDistributionAsync(
        GetDemographicDistributionInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        // Same non-null precondition on SiteMappingId as the overview.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return DistributionFailure(siteMappingResult.Message);
        }

        // Distribution is reported for the current range only.
        var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetDemographicDistributionAsync(
            CreateDistributionRequest(siteMappingResult.Data, currentDateRange, input),
            cancellationToken);
        if (result.IsFailure || result.Data == null)
        {
            return DistributionFailure(result.Message);
        }

        // Each item's Percentage is its share of the result's Total, computed only for additive
        // metrics and otherwise null. For example, a value of 25 out of a total of 200 gives 12.5.
        // The metric checked is the one from the input, not the one echoed back in the result.
        return new GetDemographicDistributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new DemographicDistributionModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Dimension = result.Data.Dimension,
                Metric = result.Data.Metric,
                Total = result.Data.Total,
                Items = result.Data.Items.Select(item => new DemographicDistributionItemModel
                {
                    DimensionValue = item.DimensionValue,
                    Value = item.Value,
                    Percentage = CalculateDistributionPercentage(input.Metric, item.Value, result.Data.Total)
                }).ToList()
            }
        };
    }

    /// <summary>
    /// Gets demographic performance rows for the selected dimension.
    /// </summary>
    public async Task<GetDemographicPerformanceResponse> GetDemographicPerformanceAsync(
        GetDemographicPerformanceInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        // Same non-null precondition on SiteMappingId as the overview.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return PerformanceFailure(siteMappingResult.Message);
        }

        // Performance rows cover the current range only.
        var (_, currentDateRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetDemographicPerformanceAsync(
            CreatePerformanceRequest(siteMappingResult.Data, currentDateRange, input),
            cancellationToken);
        if (result.IsFailure || result.Data == null)
        {
            return PerformanceFailure(result.Message);
        }

        // ActiveUsersPercentage is each row's share of the result's TotalActiveUsers; 30 of 120
        // gives 25. The mapper then copies the remaining performance metrics onto the model that
        // already holds the dimension value and this percentage.
        return new GetDemographicPerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            CurrencyCode = result.Data.CurrencyCode,
            Dimension = result.Data.Dimension,
            Data = result.Data.Items.Select(item => TrafficPerformanceMetricsModelMapper.Populate(new DemographicPerformanceItemModel
            {
                DimensionValue = item.DimensionValue,
                ActiveUsersPercentage = CalculatePercentage(item.ActiveUsers, result.Data.TotalActiveUsers)
            }, item)).ToList()
        };
    }

    /// <summary>
    /// A null source, when no item matched a range name, is passed to the mapper as is.
    /// </summary>
    private static DemographicOverviewMetricsModel CreateOverviewMetrics(DemographicOverviewApiItem? source)
    {
        return TrafficOverviewMetricsModelMapper.Populate(new DemographicOverviewMetricsModel(), source);
    }

    /// <summary>
    /// Unlike the other request builders, this one takes an arbitrary set of GA4 DateRange objects,
    /// so previous and current can travel in a single request.
    /// </summary>
    private static GetDemographicOverviewApiRequest CreatePropertyRequest(SiteMapping siteMapping, IEnumerable<global::Google.Analytics.Data.V1Beta.DateRange> dateRanges)
    {
        return new GetDemographicOverviewApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRanges = dateRanges
        };
    }

    /// <summary>
    /// Copies the mapping's GA identifiers and converts the resolved range with
    /// DateTimeHelper.CreateDateRange. The period type is derived from the input period, and
    /// dimension, metric and limit are passed through unchecked.
    /// </summary>
    private static GetDemographicTrendApiRequest CreateTrendRequest(SiteMapping siteMapping, DateRange dateRange, GetDemographicTrendInput input)
    {
        return new GetDemographicTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
            PeriodType = input.Period.GetPeriodType(),
            Dimension = input.Dimension,
            Metric = input.Metric,
            Limit = input.Limit
        };
    }

    /// <summary>
    /// Takes the period type as a parameter and has no dimension, metric or limit, because the
    /// overview trend returns whole-site metrics per time bucket.
    /// </summary>
    private static GetDemographicOverviewTrendApiRequest CreateOverviewTrendRequest(SiteMapping siteMapping, DateRange dateRange, Data.Types.GscPeriodType periodType)
    {
        return new GetDemographicOverviewTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
            PeriodType = periodType
        };
    }

    /// <summary>
    /// Carries a dimension, metric and limit but no period type, since distribution is one
    /// aggregate over the whole range.
    /// </summary>
    private static GetDemographicDistributionApiRequest CreateDistributionRequest(SiteMapping siteMapping, DateRange dateRange, GetDemographicDistributionInput input)
    {
        return new GetDemographicDistributionApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
            Dimension = input.Dimension,
            Metric = input.Metric,
            Limit = input.Limit
        };
    }

    /// <summary>
    /// Carries only a dimension and limit; performance rows return a fixed metric set, so no metric
    /// is selected.
    /// </summary>
    private static GetDemographicPerformanceApiRequest CreatePerformanceRequest(SiteMapping siteMapping, DateRange dateRange, GetDemographicPerformanceInput input)
    {
        return new GetDemographicPerformanceApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
            Dimension = input.Dimension,
            Limit = input.Limit
        };
    }

    /// <summary>
    /// A zero total returns 0 instead of dividing, because decimal division by zero throws.
    /// Otherwise the share is rounded to two places with midpoints away from zero: 1 of 800 is
    /// 0.125, which becomes 0.13, and 1 of 3 becomes 33.33.
    /// </summary>
    private static decimal CalculatePercentage(decimal value, decimal total)
    {
        return total == 0 ? 0 : Math.Round(value / total * 100, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Returns null for any metric not in DemographicAdditiveMetricFields, so only those metrics
    /// get a share of the total; membership uses that collection's own comparison.
    /// </summary>
    internal static decimal? CalculateDistributionPercentage(string metric, decimal value, decimal total)
    {
        return GoogleAnalyticsConstants.Metrics.DemographicAdditiveMetricFields.Contains(metric)
            ? CalculatePercentage(value, total)
            : null;
    }

    /// <summary>
    /// The four failure builders differ only in response type; each sets IsSuccess to false and
    /// carries the upstream message, which may be null.
    /// </summary>
    private static GetDemographicOverviewResponse OverviewFailure(string? message)
    {
        return new GetDemographicOverviewResponse { IsSuccess = false, Message = message };
    }

    private static GetDemographicTrendResponse TrendFailure(string? message)
    {
        return new GetDemographicTrendResponse { IsSuccess = false, Message = message };
    }

    private static GetDemographicDistributionResponse DistributionFailure(string? message)
    {
        return new GetDemographicDistributionResponse { IsSuccess = false, Message = message };
    }

    private static GetDemographicPerformanceResponse PerformanceFailure(string? message)
    {
        return new GetDemographicPerformanceResponse { IsSuccess = false, Message = message };
    }
}
