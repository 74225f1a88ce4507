/*
 * Serves the landing page dashboard. Every public method first awaits the traffic insights check
 * and resolves the site mapping. It then turns the requested period into GA4 date ranges for that
 * mapping, builds a request that carries the mapping's Google Analytics identifiers, calls the
 * data service and maps the API items into view models. A failed lookup or call, or one that
 * returns no data, becomes an unsuccessful response carrying the upstream message instead of being
 * thrown. Only the overview makes two calls: it runs the period comparison and the trend at the
 * same time and merges their quota. The other methods use the current period alone.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

internal class LandingPageDashboardService : SeoDashboardServiceBase, ILandingPageDashboardService
{
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    public LandingPageDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options)
        : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options)
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
    }

    public async Task<GetLandingPageOverviewResponse> GetLandingPageOverviewAsync(GetLandingPageOverviewInput input,
        CancellationToken cancellationToken = default)
    {
        // Runs before the mapping lookup in every public method, so no lookup or Analytics call
        // starts until it completes.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId is read with .Value, so input validation must already have supplied it; a
        // missing id throws here rather than producing a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        // A failed lookup and a successful lookup with no data both stop here with the lookup's
        // message, so the later steps can treat Data as non-null.
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetLandingPageOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Yields a current and a previous period worked out against this mapping. The overview
        // needs both, while the other methods keep only CurrentPeriod.
        var dateRanges = await GetGa4DateRangesFromPeriodLengthAsync(input.Period!, siteMappingResult.Data, cancellationToken);
        var previousDateRange = dateRanges.PreviousPeriod;
        var currentDateRange = dateRanges.CurrentPeriod;

        // One request carries both periods, each tagged with a name. The returned items are
        // matched back by DateRangeName using these exact strings, so the names here and in the
        // lookups below must stay identical.
        var request = new GetLandingPageOverviewApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRanges =
            [
                CreateNamedDateRange(previousDateRange.FromDate, previousDateRange.ToDate, "previous"),
                CreateNamedDateRange(currentDateRange.FromDate, currentDateRange.ToDate, "current")
            ]
        };

        // The trend covers only the current period, split into buckets by the period type that is
        // derived from the requested length.
        var trendRequest = new GetLandingPageOverviewTrendApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(currentDateRange.FromDate, currentDateRange.ToDate),
            PeriodType = input.Period.GetPeriodType()
        };

        // Both calls are started before either is awaited, so they run concurrently. If either one
        // throws, the exception comes out of WhenAll instead of becoming a failure response.
        var overviewTask = _googleAnalyticsDataService.GetLandingPageOverviewAsync(request, cancellationToken);
        var trendTask = _googleAnalyticsDataService.GetLandingPageOverviewTrendAsync(trendRequest, cancellationToken);

        await Task.WhenAll(overviewTask, trendTask);

        // Both tasks have already completed at this point, so these awaits only unwrap their
        // results.
        var result = await overviewTask;
        var trendResult = await trendTask;

        // The overview result is checked before the trend result, so when both calls fail the
        // caller sees the overview's message.
        if (result.IsFailure || result.Data == null)
        {
            return new GetLandingPageOverviewResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetLandingPageOverviewResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // Two API calls were made, so the quotas from both results feed the returned quota.
        // Previous and Current are found with ordinal matching, so "Current" would not match
        // "current"; when no item carries the name, null is handed to the mapper.
        return new GetLandingPageOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(result.Data, trendResult.Data),
            Data = new LandingPageOverviewModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Previous = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal))),
                Current = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "current", StringComparison.Ordinal))),
                Trend = trendResult.Data.Items.Select(item => new LandingPageOverviewTrendItemModel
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
                    TotalRevenue = item.TotalRevenue,
                    EngagementRate = item.EngagementRate,
                    EventCount = item.EventCount,
                    EventCountPerUser = item.EventCountPerUser,
                    UserKeyEventRate = item.UserKeyEventRate,
                    EventValue = item.EventValue,
                    PurchaseRevenue = item.PurchaseRevenue
                }).ToList()
            }
        };
    }

    public async Task<GetLandingPagePerformanceResponse> GetLandingPagePerformanceAsync(GetLandingPagePerformanceInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetLandingPagePerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Only CurrentPeriod is used here; the previous range is computed but left unused.
        var dateRanges = await GetGa4DateRangesFromPeriodLengthAsync(input.Period!, siteMappingResult.Data, cancellationToken);
        var currentDateRange = dateRanges.CurrentPeriod;

        // Throws ArgumentException for an unsupported sort field before any API call is made, and
        // that exception is not turned into a failure response.
        var request = CreatePerformanceRequest(siteMappingResult.Data, currentDateRange.FromDate, currentDateRange.ToDate, input);

        var result = await _googleAnalyticsDataService.GetLandingPagePerformanceAsync(request, cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetLandingPagePerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Pagination is built from the API's RowCount, not from the number of items mapped on this
        // page, while Data holds only the Skip and Take slice.
        return new GetLandingPagePerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = result.Data.Items.Select(CreatePerformanceItem).ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            CurrencyCode = result.Data.CurrencyCode,
            TotalSessions = result.Data.TotalSessions
        };
    }

    public async Task<GetLandingPageTrendResponse> GetLandingPageTrendAsync(GetLandingPageTrendInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetLandingPageTrendResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Computed once, so the request and the returned model report the same period type.
        var periodType = input.Period.GetPeriodType();
        var dateRanges = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var currentDateRange = dateRanges.CurrentPeriod;

        // Metric and Limit pass through unchanged from the input.
        var request = new GetLandingPageTrendApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(currentDateRange.FromDate, currentDateRange.ToDate),
            PeriodType = periodType,
            Metric = input.Metric,
            Limit = input.Limit
        };

        var result = await _googleAnalyticsDataService.GetLandingPageTrendAsync(request, cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetLandingPageTrendResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Each trend bucket keeps its own list of landing page values. Metric and PeriodType in
        // the model come from this call's input, not from the API result.
        return new GetLandingPageTrendResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new LandingPageTrendModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Trend = result.Data.Items.Select(item => new LandingPageTrendItemModel
                {
                    DateRange = item.DateRange,
                    LandingPages = item.LandingPages.Select(page => new LandingPageTrendMetricsModel
                    {
                        LandingPage = page.LandingPage,
                        Value = page.Value
                    }).ToList()
                }).ToList(),
                Metric = input.Metric,
                PeriodType = periodType
            }
        };
    }

    public async Task<GetLandingPageDistributionResponse> GetLandingPageDistributionAsync(GetLandingPageDistributionInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetLandingPageDistributionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var dateRanges = await GetGa4DateRangesFromPeriodLengthAsync(input.Period!, siteMappingResult.Data, cancellationToken);
        var currentDateRange = dateRanges.CurrentPeriod;

        var request = new GetLandingPageDistributionApiRequest
        {
            SiteMappingId = siteMappingResult.Data.Id,
            UserId = siteMappingResult.Data.GaCmsUserId,
            Email = siteMappingResult.Data.GaEmail,
            PropertyId = siteMappingResult.Data.GaPropertyId,
            DataStreamId = siteMappingResult.Data.GaDataStreamId,
            CountryId = siteMappingResult.Data.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(currentDateRange.FromDate, currentDateRange.ToDate),
            Limit = input.Limit
        };

        var result = await _googleAnalyticsDataService.GetLandingPageDistributionAsync(request, cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetLandingPageDistributionResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Percentages are taken against the API's TotalSessions, not against the sum of the
        // returned items, so the listed pages on their own can add up to less than 100.
        var items = result.Data.Items
            .Select(item => new LandingPageDistributionItemModel
            {
                LandingPage = item.LandingPage,
                Sessions = item.Sessions,
                Percentage = CalculateTopSourcePercentage(item.Sessions, result.Data.TotalSessions)
            })
            .ToList();

        // Sessions outside the returned pages go into a synthetic "Other" row. Example:
        // TotalSessions 1000 with listed pages summing to 850 gives Other 150. Math.Max clamps the
        // result to zero when the listed sum reaches or exceeds the total, as with 1020 against
        // 1000, and then no Other row is added.
        var otherSessions = Math.Max(0, result.Data.TotalSessions - items.Sum(item => item.Sessions));
        if (otherSessions > 0)
        {
            items.Add(new LandingPageDistributionItemModel
            {
                LandingPage = "Other",
                Sessions = otherSessions,
                Percentage = CalculateTopSourcePercentage(otherSessions, result.Data.TotalSessions)
            });
        }

        return new GetLandingPageDistributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new LandingPageDistributionModel
            {
                TotalSessions = result.Data.TotalSessions,
                Items = items
            }
        };
    }

    /// <summary>
    /// Builds the paged performance request for one date range, with Skip and Take becoming Offset
    /// and Limit.
    /// </summary>
    private static GetLandingPagePerformanceApiRequest CreatePerformanceRequest(SiteMapping siteMapping,
        DateTime startDate, DateTime endDate, GetLandingPagePerformanceInput input)
    {
        // The sort field is checked against an explicit list, so only these ten names reach the
        // API. Any other value, such as "bounceRate" or null, falls to the discard arm and throws.
        var sortBy = input.SortBy switch
        {
            "landingPage" => "landingPage",
            "sessions" => "sessions",
            "engagementRate" => "engagementRate",
            "keyEvents" => "keyEvents",
            "totalRevenue" => "totalRevenue",
            "averageSessionDuration" => "averageSessionDuration",
            "sessionKeyEventRate" => "sessionKeyEventRate",
            "activeUsers" => "activeUsers",
            "newUsers" => "newUsers",
            "purchaseRevenue" => "purchaseRevenue",
            _ => throw new ArgumentException($"Unsupported landing page sort field: {input.SortBy}", nameof(input.SortBy))
        };

        return new GetLandingPagePerformanceApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = sortBy,
            SortDesc = input.SortDesc,
            SearchText = NormalizeFilterValue(input.SearchText)
        };
    }

    /// <summary>
    /// Turns blank or whitespace-only search text into null so that no filter is sent, and trims
    /// anything else: "  /blog " becomes "/blog".
    /// </summary>
    private static string? NormalizeFilterValue(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Fills the shared traffic overview fields through the common mapper. The item is null when no
    /// API row carried the expected period name.
    /// </summary>
    private static LandingPageOverviewMetricsModel CreateOverviewMetrics(
        LandingPageOverviewApiItem? item)
    {
        return TrafficOverviewMetricsModelMapper.Populate(new LandingPageOverviewMetricsModel(), item);
    }

    /// <summary>
    /// Sets the landing page path itself, then lets the shared performance mapper fill in the
    /// common metric fields.
    /// </summary>
    private static LandingPagePerformanceItemModel CreatePerformanceItem(
        LandingPagePerformanceApiItem item)
    {
        return TrafficPerformanceMetricsModelMapper.Populate(new LandingPagePerformanceItemModel
        {
            LandingPage = item.LandingPage
        }, item);
    }
}
