/*
 * Builds the first-visit source and traffic channel summaries for one site mapping. Both public
 * methods follow the same order. They check the traffic insights license, then load and validate
 * the site mapping through the base class. Next they resolve the current reporting period in the
 * property's time zone, call the analytics data service and map its rows into dashboard models. A
 * failed or empty result from either the mapping lookup or the data call comes back as an
 * unsuccessful response carrying that result's message. On success the property quota from the
 * data call is passed through unchanged.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal class SeoDashboardService : SeoDashboardServiceBase, ISeoDashboardService
{
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    public SeoDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options)
        : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options) =>
        _googleAnalyticsDataService = googleAnalyticsDataService;

    public async Task<GetFirstUserSourcesResponse> GetFirstUserSourcesAsync(GetFirstUserSourcesInput input,
        CancellationToken cancellationToken = default)
    {
        // Runs first, so the license check comes before any site-mapping or analytics call;
        // nothing here catches what it throws.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId is read with Value, so a null id throws InvalidOperationException instead
        // of giving a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
            return new GetFirstUserSourcesResponse { IsSuccess = false, Message = siteMappingResult.Message };

        // The first range of the pair is discarded; only the cur range's FromDate and ToDate reach
        // the request.
        var (_, range) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var firstUserSources = await _googleAnalyticsDataService.GetFirstUserSourcesAsync(
            CreateFirstUserSourcesApiRequest(siteMappingResult.Data, range.FromDate, range.ToDate),
            cancellationToken);

        if (firstUserSources.IsFailure || firstUserSources.Data is null)
            return new GetFirstUserSourcesResponse { IsSuccess = false, Message = firstUserSources.Message };

        // Copies each source row field by field; Select keeps the order in which the data service
        // returned the sources.
        var data = new FirstUserSourcesModel
        {
            Sources = firstUserSources.Data.Sources.Select(source => new FirstUserSourceListItemModel
            {
                Source                          = source.Source,
                ActiveUsers                     = source.ActiveUsers,
                NewUsers                        = source.NewUsers,
                ScrolledUsers                   = source.ScrolledUsers,
                ScrollRate                      = source.ScrollRate,
                KeyEvents                       = source.KeyEvents,
                UserKeyEventRate                = source.UserKeyEventRate,
                AverageEngagementDurationSeconds = source.AverageEngagementDurationSeconds
            }).ToList()
        };

        return new GetFirstUserSourcesResponse
        {
            Data = data,
            PropertyQuota = firstUserSources.Data.PropertyQuota
        };
    }

    public async Task<GetTrafficSourcesResponse> GetTrafficSourcesAsync(GetTrafficSourcesInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
            return new GetTrafficSourcesResponse { IsSuccess = false, Message = siteMappingResult.Message };

        var (_, range) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // Carries the same site-mapping fields that CreateFirstUserSourcesApiRequest sets, plus
        // Limit from the input.
        var request = new GetTrafficSourcesApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(range.FromDate, range.ToDate),
            Limit = input.Limit
        };

        var result = await _googleAnalyticsDataService.GetTrafficSourcesAsync(request, cancellationToken);

        if (result.IsFailure || result.Data == null)
            return new GetTrafficSourcesResponse { IsSuccess = false, Message = result.Message };

        // Each channel's share is taken against the reported TotalSessions, not the sum of the
        // returned items, so the shares of a limited list can total less than 100.
        var items = result.Data.Items
            .Select(item => new TrafficSourceItemModel
            {
                Channel = item.Channel,
                Sessions = item.Sessions,
                Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions)
            })
            .ToList();

        // Sessions that the returned channels do not cover go into a synthetic Other row. For
        // example, a total of 1000 with items summing to 850 gives 150 sessions and 15.00 percent.
        // Math.Max keeps the value at zero if the items sum above the total, and then no row is
        // added.
        var otherSessions = Math.Max(0, result.Data.TotalSessions - items.Sum(item => item.Sessions));

        if (otherSessions > 0)
        {
            items.Add(new TrafficSourceItemModel
            {
                Channel = "Other",
                Sessions = otherSessions,
                Percentage = CalculatePercentage(otherSessions, result.Data.TotalSessions)
            });
        }

        return new GetTrafficSourcesResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficSourcesModel
            {
                TotalSessions = result.Data.TotalSessions,
                Sources = items
            }
        };
    }

    /// <summary>
    /// Copies the site mapping's analytics account, property, stream and country fields, plus the
    /// date range, into the first-user-sources request.
    /// </summary>
    private static GetFirstUserSourcesApiRequest CreateFirstUserSourcesApiRequest(Data.Entities.SiteMapping siteMapping, DateTime startDate, DateTime endDate) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate)
        };

    /// <summary>
    /// Returns 0 for a zero total to avoid dividing by zero. Otherwise it returns the share as a
    /// percentage rounded to two places with halves away from zero. For example, 1 of 3 gives
    /// 33.33, and 1 of 800 gives exactly 0.125, which rounds to 0.13.
    /// </summary>
    private static decimal CalculatePercentage(int sessions, int totalSessions) =>
        totalSessions == 0 ? 0 : decimal.Round(sessions / (decimal)totalSessions * 100, 2, MidpointRounding.AwayFromZero);
}
