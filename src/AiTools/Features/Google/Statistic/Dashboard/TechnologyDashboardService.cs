/*
 * Builds the technology dashboard responses for one site mapping and period. It resolves the
 * site's Google Analytics settings, derives the date ranges and calls the analytics data service,
 * then maps the API items into view models. Every public method runs in the same order: feature
 * check, site mapping lookup, date range derivation, one or more data service calls, then mapping.
 * A failed lookup or call returns IsSuccess = false with that step's message instead of throwing.
 * The device and browser overviews label their two ranges "previous" and "current" in the request
 * and pick the result items back out by those same labels. The three list endpoints share one
 * paged, sortable path that adds a session percentage to each row.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Inherits the site mapping lookup, date range derivation, feature check and quota merging from
/// SeoDashboardServiceBase and adds only the technology-specific requests and mapping.
/// </summary>
internal class TechnologyDashboardService(
    ISiteMappingLoader siteMappingLoader,
    IGoogleAnalyticsDataService googleAnalyticsDataService,
    ILocalizationService localizationService,
    IGoogleAnalyticsAdminService googleAnalyticsAdminService,
    LicenseValidator licenseValidator,
    DorvatixOptions options)
    : SeoDashboardServiceBase(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options), ITechnologyDashboardService
{
    /// <summary>
    /// Returns device-category metrics for the current and previous periods plus a per-date device
    /// trend, all from a single data service call.
    /// </summary>
    public async Task<GetTechnologyDeviceOverviewResponse> GetTechnologyDeviceOverviewAsync(GetTechnologyDeviceOverviewInput input, CancellationToken cancellationToken = default)
    {
        // Awaited before anything else, so no site lookup or analytics call starts until the
        // feature check has completed.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId is a precondition: if it is null, .Value throws InvalidOperationException
        // rather than producing a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTechnologyDeviceOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Both ranges are derived from the period length; the previous range is used only as the
        // comparison range in the request.
        var (previousRange, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // The period type goes along with the two named ranges so that the same call can also
        // return the trend, which covers only the current range.
        var result = await googleAnalyticsDataService.GetTechnologyDeviceOverviewAsync(CreateDeviceOverviewRequest(
            siteMappingResult.Data,
            previousRange,
            currentRange,
            input.Period.GetPeriodType()), cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTechnologyDeviceOverviewResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Current and Previous are found by ordinal, case-sensitive matches on the labels set in
        // CreateDeviceOverviewRequest. If a label is missing from the result, FirstOrDefault
        // yields null and the model gets an empty device list rather than failing.
        return new GetTechnologyDeviceOverviewResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TechnologyDeviceOverviewModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Current = CreateDeviceOverviewMetrics(result.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "current", System.StringComparison.Ordinal))),
                Previous = CreateDeviceOverviewMetrics(result.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "previous", System.StringComparison.Ordinal))),
                Trend = result.Data.Trend
                              .Select(item => new TechnologyDeviceOverviewTrendItemModel
                              {
                                  DateRange = item.DateRange,
                                  Date = item.Date,
                                  Devices = item.Devices
                                                .Select(CreateDeviceMetrics)
                                                .ToList()
                              })
                              .ToList()
            }
        };
    }

    /// <summary>
    /// Unlike the device overview, the browser comparison and the browser trend come from two
    /// separate data service calls whose results are combined.
    /// </summary>
    public async Task<GetTechnologyBrowserOverviewResponse> GetTechnologyBrowserOverviewAsync(GetTechnologyBrowserOverviewInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTechnologyBrowserOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (previousRange, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // Both requests are started without awaiting, so they run concurrently. The trend request
        // receives only the current range.
        var overviewTask = googleAnalyticsDataService.GetTechnologyBrowserOverviewAsync(CreateBrowserOverviewRequest(
            siteMappingResult.Data,
            previousRange,
            currentRange), cancellationToken);

        var trendTask = googleAnalyticsDataService.GetTechnologyBrowserOverviewTrendAsync(CreateBrowserOverviewTrendRequest(
            siteMappingResult.Data,
            currentRange,
            input.Period.GetPeriodType()), cancellationToken);

        // Waits for both calls. If either task faults, WhenAll rethrows and no failure response is
        // built.
        await Task.WhenAll(overviewTask, trendTask);

        // Both tasks have already completed here, so these awaits only unwrap the results.
        var overviewResult = await overviewTask;
        var trendResult = await trendTask;

        // The overview is checked before the trend, so when both fail, the overview's message is
        // the one returned.
        if (overviewResult.IsFailure || overviewResult.Data == null)
        {
            return new GetTechnologyBrowserOverviewResponse
            {
                IsSuccess = false,
                Message = overviewResult.Message
            };
        }

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetTechnologyBrowserOverviewResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // The property quota is combined from both calls through the base class helper, whereas
        // the device overview passes its single quota through unchanged.
        return new GetTechnologyBrowserOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(overviewResult.Data, trendResult.Data),
            Data = new TechnologyBrowserOverviewModel
            {
                CurrencyCode = overviewResult.Data.CurrencyCode,
                Current = CreateBrowserOverviewMetrics(overviewResult.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "current", System.StringComparison.Ordinal))),
                Previous = CreateBrowserOverviewMetrics(overviewResult.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "previous", System.StringComparison.Ordinal))),
                Trend = trendResult.Data.Items
                                   .Select(item => new TechnologyBrowserOverviewTrendItemModel
                                   {
                                       DateRange = item.DateRange,
                                       Date = item.Date,
                                       Browsers = item.Browsers
                                                      .Select(CreateBrowserMetrics)
                                                      .ToList()
                                   })
                                   .ToList()
            }
        };
    }

    /// <summary>
    /// Finds the resolution with the most sessions in the current range, then fetches the trend for
    /// that resolution only. The second call depends on the first call's answer, so the two cannot
    /// run in parallel.
    /// </summary>
    public async Task<GetTopScreenResolutionResponse> GetTopScreenResolutionAsync(GetTopScreenResolutionInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTopScreenResolutionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Only the current range matters here, so the previous range is discarded.
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // Sorting by sessions in descending order with Limit 1 makes the single returned row the
        // top resolution. TotalSessions from this same result later serves as the percentage
        // denominator.
        var result = await googleAnalyticsDataService.GetTopScreenResolutionAsync(new GetTechnologyPerformanceApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(currentRange.FromDate, currentRange.ToDate),
            Dimension = TechnologyPerformanceDimension.ScreenResolution,
            Limit = 1,
            SortBy = "sessions",
            SortDesc = true
        }, cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTopScreenResolutionResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // When there is no data, the method returns a successful but empty model that carries only
        // the first call's quota, and the trend call is skipped.
        var topResolution = result.Data.Items.FirstOrDefault();
        if (topResolution == null)
        {
            return new GetTopScreenResolutionResponse
            {
                PropertyQuota = result.Data.PropertyQuota,
                Data = new TopScreenResolutionModel()
            };
        }

        // The trend is filtered to the resolution string returned above and covers the same
        // current range.
        var trendResult = await googleAnalyticsDataService.GetTopScreenResolutionTrendAsync(new GetTopScreenResolutionTrendApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(currentRange.FromDate, currentRange.ToDate),
            Resolution = topResolution.Value,
            PeriodType = input.Period.GetPeriodType()
        }, cancellationToken);

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetTopScreenResolutionResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // Percentage example: 250 sessions out of 1000 total gives 25.00.
        return new GetTopScreenResolutionResponse
        {
            PropertyQuota = MergePropertyQuotas(result.Data, trendResult.Data),
            Data = new TopScreenResolutionModel
            {
                Resolution = topResolution.Value,
                Sessions = topResolution.Sessions,
                Percentage = CalculatePercentage(topResolution.Sessions, result.Data.TotalSessions),
                Trend = trendResult.Data.Items
                                   .Select(item => new TopScreenResolutionTrendItemModel
                                   {
                                       DateRange = item.DateRange,
                                       Date = item.Date,
                                       Sessions = item.Sessions
                                   })
                                   .ToList()
            }
        };
    }

    /// <summary>
    /// The three list endpoints differ only in the dimension they pass. Each input type is handed
    /// on as GetTechnologyPerformanceInput, which carries the paging and sorting.
    /// </summary>
    public Task<GetTechnologyPerformanceResponse> GetTopBrowsersAsync(GetTopBrowsersInput input, CancellationToken cancellationToken = default) =>
        GetTechnologyPerformanceAsync(input, TechnologyPerformanceDimension.Browser, cancellationToken);

    public Task<GetTechnologyPerformanceResponse> GetOperatingSystemsAsync(GetOperatingSystemsInput input, CancellationToken cancellationToken = default) =>
        GetTechnologyPerformanceAsync(input, TechnologyPerformanceDimension.OperatingSystem, cancellationToken);

    public Task<GetTechnologyPerformanceResponse> GetScreenResolutionsAsync(GetScreenResolutionsInput input, CancellationToken cancellationToken = default) =>
        GetTechnologyPerformanceAsync(input, TechnologyPerformanceDimension.ScreenResolution, cancellationToken);

    /// <summary>
    /// Shared path for the browser, operating system and screen resolution lists: a single paged
    /// call for the current range, then per-row mapping.
    /// </summary>
    private async Task<GetTechnologyPerformanceResponse> GetTechnologyPerformanceAsync(GetTechnologyPerformanceInput input, TechnologyPerformanceDimension dimension, CancellationToken cancellationToken)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTechnologyPerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // The list covers only the current period. No comparison range is requested.
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // CreatePerformanceRequest can throw for an unsupported dimension or sort field, and that
        // exception leaves this method without a failure response.
        var result = await googleAnalyticsDataService.GetTechnologyPerformanceAsync(CreatePerformanceRequest(
            siteMappingResult.Data,
            currentRange.FromDate,
            currentRange.ToDate,
            input,
            dimension), cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTechnologyPerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        return new GetTechnologyPerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            CurrencyCode = result.Data.CurrencyCode,
            Data = result.Data.Items
                               .Select(item =>
                               {
                                   // Value carries the row's dimension value, such as a browser
                                   // name. The mapper fills in the shared traffic metric fields
                                   // from the API item.
                                   var model = TrafficPerformanceMetricsModelMapper.Populate(new TechnologyPerformanceItemModel
                                   {
                                       Value = item.Value
                                   }, item);
                                   // Every row is divided by the same TotalSessions from the
                                   // result, so the percentages on one page are directly
                                   // comparable.
                                   model.Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions);

                                   return model;
                               })
                               .ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            Dimension = result.Data.Dimension,
            TotalSessions = result.Data.TotalSessions
        };
    }

    /// <summary>
    /// Translates the dimension and the caller's sort field into the Google Analytics field names
    /// and copies the site's GA credentials, dates and paging into the API request.
    /// </summary>
    private static GetTechnologyPerformanceApiRequest CreatePerformanceRequest(Data.Entities.SiteMapping siteMapping, System.DateTime startDate, System.DateTime endDate, GetTechnologyPerformanceInput input, TechnologyPerformanceDimension dimension)
    {
        // Maps the enum to its GA dimension name. An enum value outside these three throws
        // ArgumentOutOfRangeException.
        var dimensionField = dimension switch
        {
            TechnologyPerformanceDimension.Browser => "browser",
            TechnologyPerformanceDimension.OperatingSystem => "operatingSystem",
            TechnologyPerformanceDimension.ScreenResolution => "screenResolution",
            _ => throw new System.ArgumentOutOfRangeException(nameof(dimension))
        };

        // A null or empty sort defaults to "sessions", and "value" becomes the dimension field, so
        // "value" with Browser sorts by "browser". The raw field name is accepted only for the
        // dimension being queried: "operatingSystem" passes for OperatingSystem but throws
        // ArgumentException for ScreenResolution. Matching is case-sensitive, so "Sessions" also
        // throws.
        var sortBy = input.SortBy switch
        {
            null or "" => "sessions",
            "value" => dimensionField,
            "sessions" => "sessions",
            _ when input.SortBy == dimensionField => dimensionField,
            _ => throw new System.ArgumentException("Unsupported technology performance sort field: " + input.SortBy, nameof(input.SortBy))
        };

        // Skip and Take pass straight through as Offset and Limit, and SortDesc keeps the caller's
        // direction whichever sort field is chosen.
        return new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            Dimension = dimension,
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = sortBy,
            SortDesc = input.SortDesc
        };
    }

    /// <summary>
    /// The "previous" and "current" labels must match the strings searched for in
    /// GetTechnologyDeviceOverviewAsync, or the metrics on that side come back empty. The trend
    /// range repeats only the current range.
    /// </summary>
    private static GetTechnologyDeviceOverviewApiRequest CreateDeviceOverviewRequest(Data.Entities.SiteMapping siteMapping, Shared.DateRange previousRange, Shared.DateRange currentRange, Data.Types.GscPeriodType periodType) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRanges =
            [
                CreateNamedDateRange(previousRange.FromDate, previousRange.ToDate, "previous"),
                CreateNamedDateRange(currentRange.FromDate, currentRange.ToDate, "current")
            ],
            TrendDateRange = DateTimeHelper.CreateDateRange(currentRange.FromDate, currentRange.ToDate),
            PeriodType = periodType
        };

    /// <summary>
    /// Carries no trend fields, because the browser trend is requested separately through
    /// CreateBrowserOverviewTrendRequest.
    /// </summary>
    private static GetTechnologyBrowserOverviewApiRequest CreateBrowserOverviewRequest(Data.Entities.SiteMapping siteMapping, Shared.DateRange previousRange, Shared.DateRange currentRange) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRanges =
            [
                CreateNamedDateRange(previousRange.FromDate, previousRange.ToDate, "previous"),
                CreateNamedDateRange(currentRange.FromDate, currentRange.ToDate, "current")
            ]
        };

    /// <summary>
    /// Needs only the current range and the period type; no comparison range is involved in the
    /// trend.
    /// </summary>
    private static GetTechnologyBrowserOverviewTrendApiRequest CreateBrowserOverviewTrendRequest(Data.Entities.SiteMapping siteMapping, Shared.DateRange currentRange, Data.Types.GscPeriodType periodType) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(currentRange.FromDate, currentRange.ToDate),
            PeriodType = periodType
        };

    /// <summary>
    /// A null item, meaning the labelled range was absent, becomes an empty device list through the
    /// null-conditional access and the ?? [] fallback.
    /// </summary>
    private static TechnologyDeviceOverviewMetricsModel CreateDeviceOverviewMetrics(TechnologyDeviceOverviewApiItem? item) =>
        new()
        {
            Devices = item?
                             .Devices
                             .Select(CreateDeviceMetrics)
                             .ToList() ?? []
        };

    /// <summary>
    /// Used for both the comparison items and the trend entries, so both carry the same metric
    /// fields for each device category.
    /// </summary>
    private static TechnologyDeviceMetricsModel CreateDeviceMetrics(TechnologyDeviceMetricsApiItem item) =>
        TrafficOverviewMetricsModelMapper.Populate(new TechnologyDeviceMetricsModel
        {
            DeviceCategory = item.DeviceCategory
        }, item);

    /// <summary>
    /// Same null handling as the device version: a missing labelled range yields an empty browser
    /// list.
    /// </summary>
    private static TechnologyBrowserOverviewMetricsModel CreateBrowserOverviewMetrics(TechnologyBrowserOverviewApiItem? item) =>
        new()
        {
            Browsers = item?
                                .Browsers
                                .Select(CreateBrowserMetrics)
                                .ToList() ?? []
        };

    /// <summary>
    /// Shared by the comparison and trend mappings so that browser entries have one shape in both
    /// places.
    /// </summary>
    private static TechnologyBrowserMetricsModel CreateBrowserMetrics(TechnologyBrowserMetricsApiItem item) =>
        TrafficOverviewMetricsModelMapper.Populate(new TechnologyBrowserMetricsModel
        {
            Browser = item.Browser
        }, item);

    /// <summary>
    /// A total of zero returns 0 instead of dividing by zero. The decimal cast avoids integer
    /// division, where 1 / 3 would give 0. The result is rounded to two places with midpoints away
    /// from zero: 1 of 800 is 0.125 and becomes 0.13, and 1 of 3 becomes 33.33.
    /// </summary>
    private static decimal CalculatePercentage(int sessions, int totalSessions) =>
        totalSessions == 0 ? 0 : decimal.Round((decimal)sessions / totalSessions * 100m, 2, System.MidpointRounding.AwayFromZero);
}
