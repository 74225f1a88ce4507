/*
 * Serves the geographic traffic dashboard. Each public method follows the same path: it passes the
 * licence check, loads the site mapping and turns the requested period into analytics date ranges.
 * It then builds a data-API request from the mapping's analytics account fields and the input's
 * location scope, and maps the service result into a response model. A failed or empty result from
 * the mapping lookup or the data service is returned as an unsuccessful response carrying that
 * result's message. Only the detail overview uses the previous range; the other methods use the
 * current range alone. Location level names are normalized against a fixed dimension list, and
 * shares are percentages rounded to two decimals.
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
/// The base class supplies the feature gate, the site mapping lookup and the period-to-date-range
/// conversion. The injected data service runs the actual reports, and this class only shapes
/// requests and responses around it.
/// </summary>
internal class GeographicDashboardService(
    ISiteMappingLoader siteMappingLoader,
    IGoogleAnalyticsDataService googleAnalyticsDataService,
    ILocalizationService localizationService,
    IGoogleAnalyticsAdminService googleAnalyticsAdminService,
    LicenseValidator licenseValidator,
    DorvatixOptions options) : SeoDashboardServiceBase(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options), IGeographicDashboardService
{
    public async Task<GetGeographicCoverageResponse> GetGeographicCoverageAsync(GetGeographicCoverageInput input, CancellationToken cancellationToken = default)
    {
        // The feature check is awaited before anything else, so it runs ahead of the mapping
        // lookup and the report request. Every public method here keeps this order.
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);

        // Both conditions are tested because a result can be non-failing yet carry no data. Either
        // case returns an unsuccessful response with the lookup's message rather than continuing
        // with a missing mapping.
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetGeographicCoverageResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        var siteMapping = siteMappingResult.Data;
        // The previous range is discarded because coverage describes a single period.
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken);

        // The request carries the mapping's analytics account identifiers and the current range
        // only; coverage takes no location scope.
        var request = CreateCoverageRequest(siteMapping, currentRange);
        var result = await googleAnalyticsDataService.GetGeographicCoverageAsync(request, cancellationToken);

        // A failing or data-less report ends the call with the service's message, and no partial
        // model is built.
        if (result.IsFailure || result.Data is null)
        {
            return new GetGeographicCoverageResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // The totals are copied as the service returned them; nothing is summed or recounted here.
        return new GetGeographicCoverageResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new GeographicLocationCoverageModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                TotalSessions = result.Data.TotalSessions,
                TotalContinents = result.Data.TotalContinents,
                TotalCountries = result.Data.TotalCountries,
                TotalRegions = result.Data.TotalRegions,
                TotalCities = result.Data.TotalCities,
            },
        };
    }

    public async Task<GetGeographicDistributionResponse> GetGeographicDistributionAsync(GetGeographicDistributionInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetGeographicDistributionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        var siteMapping = siteMappingResult.Data;
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken);

        // The input adds the level, the metric and an optional parent scope that narrows which
        // locations are distributed.
        var request = CreateDistributionRequest(siteMapping, currentRange, input);
        var result = await googleAnalyticsDataService.GetGeographicDistributionAsync(request, cancellationToken);

        if (result.IsFailure || result.Data is null)
        {
            return new GetGeographicDistributionResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Level is echoed from the service result, not from the input, and Total is passed through
        // rather than summed from Items. Items keep the order the service returned.
        return new GetGeographicDistributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new GeographicDistributionModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Level = result.Data.Level,
                Metric = result.Data.Metric,
                Total = result.Data.Total,
                Items = result.Data.Items
                    .Select(item => new GeographicDistributionItemModel
                    {
                        Location = item.Location,
                        Value = item.Value,
                    })
                    .ToList(),
            },
        };
    }

    public async Task<GetGeographicLocationPerformanceResponse> GetGeographicLocationPerformanceAsync(GetGeographicLocationPerformanceInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetGeographicLocationPerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        var siteMapping = siteMappingResult.Data;
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken);

        // The request carries paging and sorting as well as the level and optional parent scope.
        var request = CreatePerformanceRequest(siteMapping, currentRange, input);
        var result = await googleAnalyticsDataService.GetGeographicLocationPerformanceAsync(request, cancellationToken);

        if (result.IsFailure || result.Data is null)
        {
            return new GetGeographicLocationPerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Each row becomes a performance model with its share of sessions. The pagination data is
        // built from the service's RowCount, not from the number of rows returned.
        return new GetGeographicLocationPerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = result.Data.Items
                .Select(item =>
                {
                    // The shared mapper fills the common traffic metrics from the row onto a model
                    // that already holds the location.
                    var model = TrafficPerformanceMetricsModelMapper.Populate(new GeographicLocationPerformanceItemModel
                    {
                        Location = item.Location,
                    }, item);

                    // The share is taken against the result's TotalSessions. For example, 250 of
                    // 1,000 sessions gives 25.00, and a zero total gives 0.
                    model.Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions);

                    return model;
                })
                .ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            CurrencyCode = result.Data.CurrencyCode,
        };
    }

    public async Task<GetGeographicLocationDetailOverviewResponse> GetGeographicLocationDetailOverviewAsync(GetGeographicLocationDetailOverviewInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetGeographicLocationDetailOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        var siteMapping = siteMappingResult.Data;
        // Both ranges are kept because this overview compares the current period with the previous
        // one.
        var (previousRange, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken);

        var request = CreateDetailOverviewRequest(siteMapping, previousRange, currentRange, input);
        var result = await googleAnalyticsDataService.GetGeographicLocationDetailOverviewAsync(request, cancellationToken);

        if (result.IsFailure || result.Data is null)
        {
            return new GetGeographicLocationDetailOverviewResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Current and Previous are picked by the exact, case-sensitive range names set in
        // CreateDetailOverviewRequest. When a name is missing from the items,
        // CreateOverviewMetrics receives null for that side. The scope level is normalized again
        // for the response, so it matches the spelling sent in the request.
        return new GetGeographicLocationDetailOverviewResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new GeographicLocationDetailOverviewModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                LocationScopeLevel = NormalizeLocationDimension(input.LocationScope.Level),
                LocationScopeValue = input.LocationScope.Value,
                Current = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item =>
                    string.Equals(item.DateRangeName, "current", StringComparison.Ordinal))),
                Previous = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item =>
                    string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal))),
                Trend = result.Data.Trend
                    .Select(item => new GeographicLocationDetailOverviewTrendItemModel
                    {
                        DateRange = item.DateRange,
                        Date = item.Date,
                        Sessions = item.Sessions,
                        TotalUsers = item.TotalUsers,
                        ActiveUsers = item.ActiveUsers,
                        EngagedSessions = item.EngagedSessions,
                        SessionKeyEventRate = item.SessionKeyEventRate,
                        AverageSessionDuration = item.AverageSessionDuration,
                        AverageEngagementTimePerSession = item.AverageEngagementTimePerSession,
                        BounceRate = item.BounceRate,
                        NewUsers = item.NewUsers,
                        KeyEvents = item.KeyEvents,
                        PurchaseRevenue = item.PurchaseRevenue,
                        TotalRevenue = item.TotalRevenue,
                        EngagementRate = item.EngagementRate,
                        EventCount = item.EventCount,
                        EventCountPerUser = item.EventCountPerUser,
                        UserKeyEventRate = item.UserKeyEventRate,
                        EventValue = item.EventValue,
                    })
                    .ToList(),
            },
        };
    }

    public async Task<GetGeographicLocationAcquisitionMixResponse> GetGeographicLocationAcquisitionMixAsync(GetGeographicLocationAcquisitionMixInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetGeographicLocationAcquisitionMixResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        var siteMapping = siteMappingResult.Data;
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken);

        // Acquisition mix takes a single period and a required location scope. Its request is
        // built by the generic scoped builder, which sets the date range and scope for this
        // request type.
        var request = CreateScopedRequest<GetGoogleAnalyticsPropertyApiRequest, GetGeographicLocationAcquisitionMixApiRequest>(
            siteMapping,
            currentRange,
            input.LocationScope.Level,
            input.LocationScope.Value,
            input.LocationScope.Path);
 
        // The service returns sessions per channel group together with a total used for the shares
        // below.
        var result = await googleAnalyticsDataService.GetGeographicLocationAcquisitionMixAsync(request, cancellationToken);

        if (result.IsFailure || result.Data is null)
        {
            return new GetGeographicLocationAcquisitionMixResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }


        // Each channel's share is its sessions over TotalSessions. For example, 30 of 120 sessions
        // gives 25.00.
        var response = new GetGeographicLocationAcquisitionMixResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new GeographicLocationAcquisitionMixModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                TotalSessions = result.Data.TotalSessions,
                Items = result.Data.Items
                    .Select(item => new GeographicLocationAcquisitionMixItemModel
                    {
                        ChannelGroup = item.ChannelGroup,
                        Sessions = item.Sessions,
                        Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions),
                    })
                    .ToList(),
            },
        };

        return response;
    }

    public async Task<GetGeographicLocationDevicePerformanceResponse> GetGeographicLocationDevicePerformanceAsync(GetGeographicLocationDevicePerformanceInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetGeographicLocationDevicePerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        var siteMapping = siteMappingResult.Data;
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken);

        // The same scoped builder is used here with the device request type, so its branch sets
        // the date range and scope.
        var request = CreateScopedRequest<GetGoogleAnalyticsPropertyApiRequest, GetGeographicLocationDevicePerformanceApiRequest>(
            siteMapping,
            currentRange,
            input.LocationScope.Level,
            input.LocationScope.Value,
            input.LocationScope.Path);
        var result = await googleAnalyticsDataService.GetGeographicLocationDevicePerformanceAsync(request, cancellationToken);

        if (result.IsFailure || result.Data is null)
        {
            return new GetGeographicLocationDevicePerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Device shares are based on active users rather than sessions. For example, 45 of 60
        // active users gives 75.00.
        return new GetGeographicLocationDevicePerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new GeographicLocationDevicePerformanceModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                TotalActiveUsers = result.Data.TotalActiveUsers,
                Items = result.Data.Items
                    .Select(item => new GeographicLocationDevicePerformanceItemModel
                    {
                        DeviceCategory = item.DeviceCategory,
                        ActiveUsers = item.ActiveUsers,
                        Percentage = CalculatePercentage(item.ActiveUsers, result.Data.TotalActiveUsers),
                    })
                    .ToList(),
            },
        };
    }

    /// <summary>
    /// Builds the coverage request from the mapping's analytics account fields and the single
    /// current date range, without any location scope.
    /// </summary>
    private static GetGeographicCoverageApiRequest CreateCoverageRequest(
        SiteMapping siteMapping,
        DateRange dateRange) => new()
    {
        SiteMappingId = siteMapping.Id,
        UserId = siteMapping.GaCmsUserId,
        Email = siteMapping.GaEmail,
        PropertyId = siteMapping.GaPropertyId,
        DataStreamId = siteMapping.GaDataStreamId,
        CountryId = siteMapping.GaCountryId,
        DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
    };

    /// <summary>
    /// When ParentScope is null, the parent value and path become null and the normalized level is
    /// null as well. The distribution is then not narrowed to a parent location.
    /// </summary>
    private static GetGeographicDistributionApiRequest CreateDistributionRequest(
        SiteMapping siteMapping,
        DateRange dateRange,
        GetGeographicDistributionInput input) => new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
            Level = NormalizeLocationDimension(input.Level),
            Metric = input.Metric,
            ParentScopeLevel = NormalizeLocationDimension(input.ParentScope?.Level),
            ParentScopeValue = input.ParentScope?.Value,
            ParentScopePath = input.ParentScope?.Path,
        };

    /// <summary>
    /// Skip and Take from the paged input become Offset and Limit. SortBy falls back to sessions
    /// when the caller gives none, while the sort direction is passed as given.
    /// </summary>
    private static GetGeographicLocationPerformanceApiRequest CreatePerformanceRequest(
        SiteMapping siteMapping,
        DateRange dateRange,
        GetGeographicLocationPerformanceInput input) => new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate),
            Level = NormalizeLocationDimension(input.Level),
            ParentScopeLevel = NormalizeLocationDimension(input.ParentScope?.Level),
            ParentScopeValue = input.ParentScope?.Value,
            ParentScopePath = input.ParentScope?.Path,
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = input.SortBy ?? "sessions",
            SortDesc = input.SortDesc,
        };

    /// <summary>
    /// The previous range is listed before the current one, and each is tagged with the name later
    /// used to pick rows out of the response. The trend covers only the current range, and the
    /// period type is derived from the same period that produced both ranges.
    /// </summary>
    private static GetGeographicLocationDetailOverviewApiRequest CreateDetailOverviewRequest(
        SiteMapping siteMapping,
        DateRange previousRange,
        DateRange currentRange,
        GetGeographicLocationDetailOverviewInput input) => new()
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
                CreateNamedDateRange(currentRange.FromDate, currentRange.ToDate, "current"),
            ],
            TrendDateRange = DateTimeHelper.CreateDateRange(currentRange.FromDate, currentRange.ToDate),
            PeriodType = input.Period.GetPeriodType(),
            LocationScopeLevel = NormalizeLocationDimension(input.LocationScope.Level),
            LocationScopeValue = input.LocationScope.Value,
            LocationScopePath = input.LocationScope.Path,
        };

    /// <summary>
    /// Sets the account fields shared by all property requests on any TRequest. It then type-tests
    /// the instance, because the date range and location scope live on the concrete acquisition and
    /// device request types. Any other TRequest comes back with only the shared fields set.
    /// </summary>
    private static TRequest CreateScopedRequest<TBase, TRequest>(
    SiteMapping siteMapping,
    DateRange dateRange,
    string scopeDimension,
    string scopeValue,
    string scopePath)
    where TBase : GetGoogleAnalyticsPropertyApiRequest
    where TRequest : TBase, new()
    {
        var request = new TRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
        };

        // The two branches are alike, but each must assign through its own concrete type.
        if (request is GetGeographicLocationAcquisitionMixApiRequest acquisitionRequest)
        {
            acquisitionRequest.DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate);
            acquisitionRequest.LocationScopeLevel = NormalizeLocationDimension(scopeDimension);
            acquisitionRequest.LocationScopeValue = scopeValue;
            acquisitionRequest.LocationScopePath = scopePath;
        }
        else if (request is GetGeographicLocationDevicePerformanceApiRequest devicePerformanceRequest)
        {
            devicePerformanceRequest.DateRange = DateTimeHelper.CreateDateRange(dateRange.FromDate, dateRange.ToDate);
            devicePerformanceRequest.LocationScopeLevel = NormalizeLocationDimension(scopeDimension);
            devicePerformanceRequest.LocationScopeValue = scopeValue;
            devicePerformanceRequest.LocationScopePath = scopePath;
        }

        return request;
    }

    /// <summary>
    /// Wraps the shared overview mapper so the current and previous sides are filled the same way,
    /// even when the matching item is null.
    /// </summary>
    private static GeographicLocationOverviewMetricsModel CreateOverviewMetrics(GeographicLocationDetailOverviewApiItem? item) =>
    TrafficOverviewMetricsModelMapper.Populate(new GeographicLocationOverviewMetricsModel(), item);

    /// <summary>
    /// Decimal division keeps the fraction before rounding, and a zero total returns 0 instead of
    /// dividing by zero. For example, 1 of 3 gives 33.33, and 1 of 800 gives 0.125, which rounds
    /// away from zero to 0.13.
    /// </summary>
    private static decimal CalculatePercentage(int sessions, int totalSessions) =>
        totalSessions == 0
            ? 0M
            : decimal.Round((decimal)sessions / totalSessions * 100M, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Returns the canonical spelling from the known geographic dimensions that matches
    /// case-insensitively. For example, a differently cased name maps to the list's own form. Null
    /// or an unknown name yields null.
    /// </summary>
    private static string NormalizeLocationDimension(string? dimension) =>
        GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.FirstOrDefault(value =>
        string.Equals(value, dimension, StringComparison.OrdinalIgnoreCase));
}
