/*
 * Serves the realtime visitor dashboard: each public method runs the feature check, loads the site
 * mapping named by the input, copies that mapping's property and account details into an analytics
 * data request, and maps the reply into a dashboard response. A failed mapping lookup or data call
 * ends in a response with IsSuccess false and that step's message, never a partial list. Top
 * events also asks the admin service for the property's key events, to flag rows. The property
 * quota from each data call is passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard.Realtime;

/// <summary>
/// Gets the feature check, site mapping lookup and percentage helper from its base class; the admin
/// service goes both to the base and to the key-event lookup here.
/// </summary>
internal class RealtimeDashboardService : SeoDashboardServiceBase, IRealtimeDashboardService
{
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;
    private readonly IGoogleAnalyticsAdminService _googleAnalyticsAdminService;
    /// <summary>
    /// Supplies the per-site dashboard cache generation that the top-events method sends with its
    /// key-event request.
    /// </summary>
    private readonly GoogleAnalyticsDataCacheKeyHelper _cacheHelper;

    public RealtimeDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        ILocalizationService localizationService,
        GoogleAnalyticsDataCacheKeyHelper cacheHelper,
        LicenseValidator licenseValidator,
        DorvatixOptions options)
        : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options)
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
        _googleAnalyticsAdminService = googleAnalyticsAdminService;
        _cacheHelper = cacheHelper;
    }

    public async Task<GetRealtimeStatisticsResponse> GetRealtimeStatisticsAsync(GetGoogleAnalyticsDashboardInput input, CancellationToken cancellationToken = default)
    {
        // Awaited first in every entry point, before any mapping lookup or API call; its outcome
        // is not inspected here, so it can stop a call only by throwing.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId must be set: the null-forgiving operator only silences the compiler, and
        // reading Value of an empty id throws instead of returning a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetRealtimeStatisticsResponse { IsSuccess = false, Message = siteMappingResult.Message };
        }

        // Copies the mapping's id, user, email, property, data stream and country id into the
        // request; see CreateApiRequest.
        var apiRequest = CreateApiRequest<GetGoogleAnalyticsPropertyApiRequest>(siteMappingResult.Data);
        var apiResult = await _googleAnalyticsDataService.GetRealtimeStatisticsAsync(apiRequest, cancellationToken);
        if (apiResult.IsFailure || apiResult.Data is null)
        {
            return new GetRealtimeStatisticsResponse { IsSuccess = false, Message = apiResult.Message };
        }

        return new GetRealtimeStatisticsResponse
        {
            Data = new RealtimeStatisticsModel
            {
                ActiveUsersLast30Minutes = apiResult.Data.ActiveUsersLast30Minutes,
                ActiveUsersPreviousMinute = apiResult.Data.ActiveUsersPreviousMinute,
                DeviceBreakdown = apiResult.Data.DeviceBreakdown.Select(device => new RealtimeDeviceBreakdownModel
                {
                    DeviceCategory = device.DeviceCategory,
                    ActiveUsers = device.ActiveUsers,
                    Percentage = CalculateTopSourcePercentage(device.ActiveUsers, apiResult.Data.ActiveUsersLast30Minutes)
                }).ToList()
            },
            PropertyQuota = apiResult.Data.PropertyQuota
        };
    }

    /// <summary>
    /// Returns the per-minute series as given, one model per API row in API order, with no sorting
    /// or gap filling here.
    /// </summary>
    public async Task<GetRealtimeTrafficResponse> GetRealtimeTrafficAsync(GetGoogleAnalyticsDashboardInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetRealtimeTrafficResponse { IsSuccess = false, Message = siteMappingResult.Message };
        }

        var apiRequest = CreateApiRequest<GetGoogleAnalyticsPropertyApiRequest>(siteMappingResult.Data);
        var apiResult = await _googleAnalyticsDataService.GetRealtimeTrafficAsync(apiRequest, cancellationToken);
        if (apiResult.IsFailure || apiResult.Data is null)
        {
            return new GetRealtimeTrafficResponse { IsSuccess = false, Message = apiResult.Message };
        }

        return new GetRealtimeTrafficResponse
        {
            Data = new RealtimeTrafficModel
            {
                TrafficByMinute = apiResult.Data.TrafficByMinute.Select(item => new RealtimeTrafficByMinuteModel
                {
                    MinutesAgo = item.MinutesAgo,
                    ScreenPageViews = item.ScreenPageViews,
                    EventCount = item.EventCount,
                    KeyEvents = item.KeyEvents,
                    ActiveUsers = item.ActiveUsers
                }).ToList()
            },
            PropertyQuota = apiResult.Data.PropertyQuota
        };
    }

    public async Task<GetRealtimeTopPagesResponse> GetRealtimeTopPagesAsync(GetRealtimeTopPagesInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetRealtimeTopPagesResponse { IsSuccess = false, Message = siteMappingResult.Message };
        }

        // Built by hand rather than through CreateBreakdownRequest, so Country keeps its default
        // and pages are not filtered by location.
        var request = CreateApiRequest<GetRealtimeBreakdownApiRequest>(siteMappingResult.Data);
        request.Dimension = "unifiedScreenName";
        request.Metrics = new[] { "activeUsers", "screenPageViews" };
        // Rows are ranked by active users and cut to input.Limit; screen page views come along as
        // a second metric.
        request.SortBy = "activeUsers";
        request.Limit = input.Limit;

        var apiResult = await _googleAnalyticsDataService.GetRealtimeBreakdownAsync(request, cancellationToken);
        if (apiResult.IsFailure || apiResult.Data is null)
        {
            return new GetRealtimeTopPagesResponse { IsSuccess = false, Message = apiResult.Message };
        }

        return new GetRealtimeTopPagesResponse
        {
            Data = apiResult.Data.Items.Select(item => new RealtimeTopPageItemModel
            {
                PageTitle = item.DimensionValue,
                ActiveUsers = item.Values["activeUsers"],
                ScreenPageViews = item.Values["screenPageViews"]
            }).ToList(),
            PropertyQuota = apiResult.Data.PropertyQuota
        };
    }

    public async Task<GetRealtimeLocationsResponse> GetRealtimeLocationsAsync(GetRealtimeLocationsInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetRealtimeLocationsResponse { IsSuccess = false, Message = siteMappingResult.Message };
        }

        var request = CreateApiRequest<GetRealtimeBreakdownApiRequest>(siteMappingResult.Data);
        // The dimension is chosen by the caller and may be narrowed by country; the country is
        // trimmed, so " Norway " is sent as "Norway" and null stays null.
        request.Dimension = input.Dimension;
        request.Metrics = new[] { "activeUsers" };
        request.SortBy = "activeUsers";
        request.Limit = input.Limit;
        request.Country = input.Country?.Trim();

        var apiResult = await _googleAnalyticsDataService.GetRealtimeBreakdownAsync(request, cancellationToken);
        if (apiResult.IsFailure || apiResult.Data is null)
        {
            return new GetRealtimeLocationsResponse { IsSuccess = false, Message = apiResult.Message };
        }

        return new GetRealtimeLocationsResponse
        {
            Dimension = input.Dimension,
            Data = apiResult.Data.Items.Select(item => new RealtimeLocationItemModel
            {
                Location = item.DimensionValue,
                Country = input.Dimension == "country" ? item.DimensionValue : item.Country,
                ActiveUsers = item.Values["activeUsers"]
            }).ToList(),
            PropertyQuota = apiResult.Data.PropertyQuota
        };
    }

    public async Task<GetRealtimeTopEventsResponse> GetRealtimeTopEventsAsync(GetRealtimeTopEventsInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetRealtimeTopEventsResponse { IsSuccess = false, Message = siteMappingResult.Message };
        }

        // Read once for this site and sent with the key-event lookup below.
        var cacheGeneration = _cacheHelper.GetCurrentDashboardCacheGeneration(siteMappingResult.Data.Id);
        // Event names ranked by event count, with key-event counts as a second metric and no
        // country filter.
        var request = CreateBreakdownRequest(siteMappingResult.Data, input.Limit, "eventName", new[] { "eventCount", "keyEvents" }, "eventCount", null);
        var apiResult = await _googleAnalyticsDataService.GetRealtimeBreakdownAsync(request, cancellationToken);
        if (apiResult.IsFailure || apiResult.Data is null)
        {
            return new GetRealtimeTopEventsResponse { IsSuccess = false, Message = apiResult.Message };
        }

        var keyEventsRequest = new GetGoogleAnalyticsKeyEventsApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            DashboardCacheGeneration = cacheGeneration,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId
        };
        var keyEventsResult = await _googleAnalyticsAdminService.GetKeyEventsAsync(keyEventsRequest, cancellationToken);
        // A failed lookup, or one with no data, does not fail the response: the set stays null, so
        // every row's IsKeyEvent is null (unknown) rather than false.
        var keyEventNames = keyEventsResult.IsSuccess && keyEventsResult.Data is not null
            ? new HashSet<string>(keyEventsResult.Data.EventNames, StringComparer.Ordinal)
            : null;

        return new GetRealtimeTopEventsResponse
        {
            Data = apiResult.Data.Items.Select(item => new RealtimeTopEventItemModel
            {
                EventName = item.DimensionValue,
                EventCount = item.Values["eventCount"],
                KeyEvents = item.Values["keyEvents"],
                IsKeyEvent = keyEventNames?.Contains(item.DimensionValue)
            }).ToList(),
            PropertyQuota = apiResult.Data.PropertyQuota
        };
    }

    /// <summary>
    /// Generic breakdown for a caller-chosen dimension and metrics; the feature check and mapping
    /// lookup happen inside GetBreakdownAsync, and the response echoes the resolved metrics and
    /// sort key.
    /// </summary>
    public async Task<GetRealtimeBreakdownResponse> GetRealtimeBreakdownAsync(GetRealtimeBreakdownInput input, CancellationToken cancellationToken = default)
    {
        // Duplicate metric names are dropped in first-seen order, so activeUsers, eventCount,
        // activeUsers becomes activeUsers, eventCount.
        var metrics = input.Metrics.Distinct(StringComparer.Ordinal).ToArray();
        // Without SortBy, the first remaining metric is used, so the example above sorts by
        // activeUsers; with no metrics either, an empty sort key is sent.
        var sortBy = input.SortBy ?? metrics.FirstOrDefault() ?? string.Empty;
        // The breakdown input is passed where a top-pages input is expected; only its
        // SiteMappingId and Limit are read there.
        var apiResult = await GetBreakdownAsync(input, input.Dimension, metrics, sortBy, input.Country, cancellationToken);
        if (apiResult.IsFailure || apiResult.Data is null)
        {
            return new GetRealtimeBreakdownResponse { IsSuccess = false, Message = apiResult.Message };
        }

        return new GetRealtimeBreakdownResponse
        {
            Dimension = input.Dimension,
            Metrics = metrics,
            SortBy = sortBy,
            Data = apiResult.Data.Items.Select(item => new RealtimeBreakdownItemModel
            {
                DimensionValue = item.DimensionValue,
                Country = item.Country,
                Values = item.Values
            }).ToList(),
            PropertyQuota = apiResult.Data.PropertyQuota
        };
    }

    /// <summary>
    /// Turns a mapping failure into a failed result that carries the lookup message; otherwise it
    /// returns the data service's result unchanged.
    /// </summary>
    private async Task<Result<GetRealtimeBreakdownApiResults>> GetBreakdownAsync(
        GetRealtimeTopPagesInput input,
        string dimension,
        string[] metrics,
        string sortBy,
        string? country,
        CancellationToken cancellationToken)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return Result<GetRealtimeBreakdownApiResults>.Failure(siteMappingResult.Message);
        }

        var request = CreateBreakdownRequest(siteMappingResult.Data, input.Limit, dimension, metrics, sortBy, country);
        return await _googleAnalyticsDataService.GetRealtimeBreakdownAsync(request, cancellationToken);
    }

    /// <summary>
    /// Sets the breakdown fields on top of the common property request; a null country stays null.
    /// </summary>
    private static GetRealtimeBreakdownApiRequest CreateBreakdownRequest(
        SiteMapping siteMapping,
        int limit,
        string dimension,
        string[] metrics,
        string sortBy,
        string? country)
    {
        var request = CreateApiRequest<GetRealtimeBreakdownApiRequest>(siteMapping);
        request.Dimension = dimension;
        request.Metrics = metrics;
        request.SortBy = sortBy;
        request.Limit = limit;
        request.Country = country?.Trim();
        return request;
    }

    /// <summary>
    /// Builds any request type that derives from the property request and has a public
    /// parameterless constructor, so every call carries the same site identity and account fields
    /// from the mapping.
    /// </summary>
    private static T CreateApiRequest<T>(SiteMapping siteMapping)
        where T : GetGoogleAnalyticsPropertyApiRequest, new()
    {
        return new T
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId
        };
    }
}
