/*
 * Builds three retention dashboards from analytics data: overview metrics with a trend, cohort
 * retention curves, and a new-versus-returning user mix. Each public method runs the same steps in
 * order: it awaits the traffic-insights feature check, loads the site mapping, derives previous
 * and current date ranges, queries the data service, and maps the raw items into response models.
 * The overview and user-mix methods start two data-service calls at once and merge their property
 * quotas. The cohort method makes one call, and for weekly periods it swaps in a range of whole
 * weeks in the property's reporting time zone. A failed mapping lookup or data call returns an
 * unsuccessful response that carries that result's message.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Site mapping lookup, the feature check, reporting-time-zone lookup, quota merging and GA4
/// date-range derivation all come from SeoDashboardServiceBase; this class only adds the
/// retention-specific requests and mapping.
/// </summary>
internal class RetentionDashboardService : SeoDashboardServiceBase, IRetentionDashboardService
{
    /// <summary>
    /// Data service for every retention query; each method returns a Result whose failure message
    /// is passed straight back to the caller.
    /// </summary>
    private readonly IGoogleAnalyticsDataService _dataService;
    
    public RetentionDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options
    ) : base(siteMappingLoader, localizationService, googleAnalyticsAdminService, licenseValidator, options)
    {
        _dataService = googleAnalyticsDataService;
    }

    /// <summary>
    /// Returns current and previous totals for the same metric set plus a trend across the current
    /// range. Both totals come from one overview call that carries two named ranges, and the trend
    /// comes from a second call made in parallel.
    /// </summary>
    public async Task<GetRetentionOverviewResponse> GetRetentionOverviewAsync(
        GetRetentionOverviewInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId must be set: calling Value on an empty nullable throws
        // InvalidOperationException before any query runs.
        Result<SiteMapping> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return new GetRetentionOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // The period type (for example weekly or monthly) decides how the trend call buckets its
        // points. It is also echoed in the response so the client can label them.
        GscPeriodType periodType = input.Period.GetPeriodType();
        (DateRange previousRange, DateRange currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMappingResult.Data,
            cancellationToken
        );
        SiteMapping siteMapping = siteMappingResult.Data;

        // The task is started without awaiting so the overview and trend requests run
        // concurrently.
        Task<Result<GetRetentionOverviewApiResults>> overviewTask = _dataService.GetRetentionOverviewAsync(
            CreateOverviewRequest(siteMapping, previousRange, currentRange),
            cancellationToken
        );
        Task<Result<GetRetentionOverviewTrendApiResults>> trendTask = _dataService.GetRetentionOverviewTrendAsync(
            CreateTrendRequest(siteMapping, currentRange, periodType),
            cancellationToken
        );

        // If either task faults, WhenAll rethrows its exception here, so only Result failures
        // reach the checks below. After this the two awaits just unwrap finished tasks.
        await Task.WhenAll(overviewTask, trendTask);

        Result<GetRetentionOverviewApiResults> overviewResult = await overviewTask;
        Result<GetRetentionOverviewTrendApiResults> trendResult = await trendTask;

        // The overview result is checked first, so when both calls fail the caller sees the
        // overview message.
        if (overviewResult.IsFailure || overviewResult.Data is null)
        {
            return CreateOverviewFailureResponse(overviewResult.Message);
        }

        if (trendResult.IsFailure || trendResult.Data is null)
        {
            return CreateOverviewFailureResponse(trendResult.Message);
        }

        // The names "current" and "previous" must match the ones CreateOverviewRequest sends. A
        // missing name gives null, which CreateOverviewMetrics turns into a model with default
        // values rather than failing.
        RetentionOverviewMetricsModel current = CreateOverviewMetrics(
            overviewResult.Data.Items.FirstOrDefault(item =>
                string.Equals(item.DateRangeName, "current", StringComparison.Ordinal)
            )
        );

        RetentionOverviewMetricsModel previous = CreateOverviewMetrics(
            overviewResult.Data.Items.FirstOrDefault(item =>
                string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal)
            )
        );

        // The quota reported is the merge of both calls, since each one consumed property quota.
        return new GetRetentionOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(overviewResult.Data, trendResult.Data),
            Data = new RetentionOverviewModel
            {
                CurrencyCode = overviewResult.Data.CurrencyCode,
                Period = input.Period,
                PeriodType = periodType,
                Current = current,
                Previous = previous,
                Trend = trendResult.Data.Items.Select(CreateTrendItem).ToList()
            }
        };
    }

    /// <summary>
    /// Returns one retention curve per cohort over the current range, with each point's rate
    /// measured against the cohort's starting size.
    /// </summary>
    public async Task<GetRetentionCohortResponse> GetRetentionCohortAsync(
        GetRetentionCohortInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return CreateCohortFailureResponse(siteMappingResult.Message);
        }

        GscPeriodType periodType = input.Period.GetPeriodType();
        SiteMapping siteMapping = siteMappingResult.Data;
        (_, DateRange currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMapping,
            cancellationToken
        );

        // Weekly cohorts need whole Sunday-to-Saturday weeks in the property's own time zone, so
        // the base range is replaced. Other period types keep the range from the base class.
        if (periodType == GscPeriodType.Weekly)
        {
            TimeZoneInfo reportingTimeZone = await GetGa4ReportingTimeZoneAsync(siteMapping, cancellationToken);
            currentRange = GetGa4WeeklyCohortRange(input.Period, reportingTimeZone);
        }

        // CreateCohortRequest also receives the period so it can derive how many offsets to
        // request.
        Result<GetRetentionCohortApiResults> cohortResult = await _dataService.GetRetentionCohortAsync(
            CreateCohortRequest(siteMappingResult.Data, currentRange, periodType, input.Period),
            cancellationToken
        );

        if (cohortResult.IsFailure || cohortResult.Data is null)
        {
            return CreateCohortFailureResponse(cohortResult.Message);
        }

        // The items are materialized once here because CreateRetentionCohorts groups and
        // enumerates them several times.
        List<RetentionCohortApiItem> rawItems = cohortResult.Data.Items.ToList();

        return new GetRetentionCohortResponse
        {
            PropertyQuota = cohortResult.Data.PropertyQuota,
            Data = new RetentionCohortModel
            {
                Period = input.Period,
                PeriodType = periodType,
                DateRange = currentRange,
                Cohorts = CreateRetentionCohorts(rawItems, periodType)
            }
        };
    }

    /// <summary>
    /// Returns new, returning and total users for the current and previous ranges, plus a trend
    /// across the current range. It follows the same parallel two-call pattern as
    /// GetRetentionOverviewAsync.
    /// </summary>
    public async Task<GetRetentionUserMixOverviewResponse> GetRetentionUserMixOverviewAsync(
        GetRetentionUserMixOverviewInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);

        if (siteMappingResult.IsFailure || siteMappingResult.Data is null)
        {
            return CreateUserMixOverviewFailureResponse(siteMappingResult.Message);
        }

        GscPeriodType periodType = input.Period.GetPeriodType();
        (DateRange previousRange, DateRange currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(
            input.Period,
            siteMappingResult.Data,
            cancellationToken
        );

        Task<Result<GetRetentionUserMixOverviewApiResults>> overviewTask = _dataService
            .GetRetentionUserMixOverviewAsync(
                CreateUserMixOverviewRequest(siteMappingResult.Data, previousRange, currentRange),
                cancellationToken
            );
        Task<Result<GetRetentionUserMixTrendApiResults>> trendTask = _dataService.GetRetentionUserMixTrendAsync(
            CreateUserMixTrendRequest(siteMappingResult.Data, currentRange, periodType),
            cancellationToken
        );

        await Task.WhenAll(overviewTask, trendTask);

        Result<GetRetentionUserMixOverviewApiResults> overviewResult = await overviewTask;
        Result<GetRetentionUserMixTrendApiResults> trendResult = await trendTask;

        // As in the overview, the summary call's failure takes priority over the trend's when both
        // fail.
        if (overviewResult.IsFailure || overviewResult.Data is null)
        {
            return CreateUserMixOverviewFailureResponse(overviewResult.Message);
        }

        if (trendResult.IsFailure || trendResult.Data is null)
        {
            return CreateUserMixOverviewFailureResponse(trendResult.Message);
        }

        return new GetRetentionUserMixOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(overviewResult.Data, trendResult.Data),
            Data = new RetentionUserMixOverviewModel
            {
                Period = input.Period,
                PeriodType = periodType,
                Current = CreateUserMixSummary(overviewResult.Data.Items, "current"),
                Previous = CreateUserMixSummary(overviewResult.Data.Items, "previous"),
                Trend = trendResult.Data.Items.Select(CreateUserMixItem).ToList()
            }
        };
    }

    /// <summary>
    /// Covers the most recent whole weeks before today. Only the 6- and 12-week periods are
    /// accepted; any other period throws ArgumentOutOfRangeException, so this must only be called
    /// for weekly period types.
    /// </summary>
    private static DateRange GetGa4WeeklyCohortRange(
        PeriodLength period,
        TimeZoneInfo reportingTimeZone
    )
    {
        int weeks = period switch
        {
            PeriodLength.Period6Weeks => 6,
            PeriodLength.Period12Weeks => 12,
            _ => throw new ArgumentOutOfRangeException(nameof(period), period, null)
        };

        // Converting now into the reporting time zone makes "today" the property's calendar date
        // rather than the server's UTC date.
        DateTimeOffset reportingTime = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, reportingTimeZone);
        DateTime reportingDate = reportingTime.Date;
        // DayOfWeek counts Sunday as 0 and Saturday as 6, so stepping back DayOfWeek + 1 days
        // always lands on the latest Saturday strictly before today. Wednesday (3) goes back 4
        // days, Sunday (0) goes back 1, and Saturday (6) goes back 7, so the partial current week
        // is never included.
        DateTime fullWeekEndDate = reportingDate.AddDays(-((int)reportingDate.DayOfWeek + 1));

        // The start is weeks × 7 − 1 days before the Saturday, which is a Sunday. For 6 weeks that
        // is 41 days back, giving 42 inclusive days.
        return new DateRange
        {
            FromDate = fullWeekEndDate.AddDays(-(weeks * 7) + 1),
            ToDate = fullWeekEndDate
        };
    }

    /// <summary>
    /// The three failure builders set only IsSuccess and Message, so failed responses carry no data
    /// or quota.
    /// </summary>
    private static GetRetentionOverviewResponse CreateOverviewFailureResponse(
        string? message
    )
    {
        return new GetRetentionOverviewResponse
        {
            IsSuccess = false,
            Message = message
        };
    }

    private static GetRetentionCohortResponse CreateCohortFailureResponse(
        string? message
    )
    {
        return new GetRetentionCohortResponse
        {
            IsSuccess = false,
            Message = message
        };
    }

    private static GetRetentionUserMixOverviewResponse CreateUserMixOverviewFailureResponse(
        string? message
    )
    {
        return new GetRetentionUserMixOverviewResponse
        {
            IsSuccess = false,
            Message = message
        };
    }

    /// <summary>
    /// Sends both ranges in one request, tagged "previous" and "current". The response items are
    /// later picked out by these exact ordinal names.
    /// </summary>
    private static GetRetentionOverviewApiRequest CreateOverviewRequest(
        SiteMapping siteMapping,
        DateRange previousRange,
        DateRange currentRange
    )
    {
        return new GetRetentionOverviewApiRequest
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
    }

    /// <summary>
    /// The trend uses only the current range, split into points by periodType.
    /// </summary>
    private static GetRetentionOverviewTrendApiRequest CreateTrendRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GscPeriodType periodType
    )
    {
        return new GetRetentionOverviewTrendApiRequest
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
    }

    /// <summary>
    /// Mirrors CreateOverviewRequest, and its range names are the ones CreateUserMixSummary filters
    /// on.
    /// </summary>
    private static GetRetentionUserMixOverviewApiRequest CreateUserMixOverviewRequest(
        SiteMapping siteMapping,
        DateRange previousRange,
        DateRange currentRange
    )
    {
        return new GetRetentionUserMixOverviewApiRequest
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
    }

    private static GetRetentionUserMixApiRequest CreateUserMixTrendRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GscPeriodType periodType
    )
    {
        return new GetRetentionUserMixApiRequest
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
    }

    /// <summary>
    /// EndOffset limits how many periods after each cohort's start are requested; it comes from the
    /// period rather than the range.
    /// </summary>
    private static GetRetentionCohortApiRequest CreateCohortRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GscPeriodType periodType,
        PeriodLength period
    )
    {
        return new GetRetentionCohortApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            CurrentDateRange = currentRange,
            PeriodType = periodType,
            EndOffset = GetRetentionEndOffset(period)
        };
    }

    /// <summary>
    /// The source may be null when no item matched a range name. In that case the new model is
    /// returned untouched, so a missing range reads as an empty period instead of an error.
    /// </summary>
    private static RetentionOverviewMetricsModel CreateOverviewMetrics(
        RetentionOverviewMetricsApiItem source
    )
    {
        RetentionOverviewMetricsModel target = new RetentionOverviewMetricsModel();

        if (source is not null)
        {
            target.Sessions = source.Sessions;
            target.TotalUsers = source.TotalUsers;
            target.ActiveUsers = source.ActiveUsers;
            target.EngagedSessions = source.EngagedSessions;
            target.SessionKeyEventRate = source.SessionKeyEventRate;
            target.AverageSessionDuration = source.AverageSessionDuration;
            target.AverageEngagementTimePerSession = source.AverageEngagementTimePerSession;
            target.BounceRate = source.BounceRate;
            target.NewUsers = source.NewUsers;
            target.KeyEvents = source.KeyEvents;
            target.PurchaseRevenue = source.PurchaseRevenue;
            target.TotalRevenue = source.TotalRevenue;
            target.EngagementRate = source.EngagementRate;
            target.EventCount = source.EventCount;
            target.EventCountPerUser = source.EventCountPerUser;
            target.UserKeyEventRate = source.UserKeyEventRate;
            target.EventValue = source.EventValue;
            target.Active1DayUsers = source.Active1DayUsers;
            target.Active7DayUsers = source.Active7DayUsers;
            target.Active28DayUsers = source.Active28DayUsers;
        }

        return target;
    }

    /// <summary>
    /// A one-to-one copy from the data-service item to the response model with no calculation. A
    /// new metric must be added here and in CreateOverviewMetrics to reach both totals and trend.
    /// </summary>
    internal static RetentionOverviewTrendItemModel CreateTrendItem(
        RetentionOverviewTrendApiItem item
    )
    {
        return new RetentionOverviewTrendItemModel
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
            Active1DayUsers = item.Active1DayUsers,
            Active7DayUsers = item.Active7DayUsers,
            Active28DayUsers = item.Active28DayUsers
        };
    }

    /// <summary>
    /// Another field-for-field copy, so trend points keep the data service's own new, returning and
    /// total counts per date.
    /// </summary>
    private static RetentionUserMixItemModel CreateUserMixItem(
        RetentionUserMixApiItem item
    )
    {
        return new RetentionUserMixItemModel
        {
            DateRange = item.DateRange,
            Date = item.Date,
            NewUsers = item.NewUsers,
            ReturningUsers = item.ReturningUsers,
            TotalUsers = item.TotalUsers
        };
    }

    /// <summary>
    /// Filters by range name and sums each count. The lazy filter runs once per Sum, and no
    /// matching rows gives zeros. Enumerable.Sum on int is checked, so a total beyond int range
    /// throws OverflowException.
    /// </summary>
    private static (int NewUsers, int ReturningUsers, int TotalUsers) CreateUserMixOverview(
        IEnumerable<RetentionUserMixApiItem> items,
        string dateRangeName
    )
    {
        IEnumerable<RetentionUserMixApiItem> matchingItems = items.Where(item =>
            string.Equals(item.DateRangeName, dateRangeName, StringComparison.Ordinal)
        );
        int newUsers = matchingItems.Sum(item => item.NewUsers);
        int returningUsers = matchingItems.Sum(item => item.ReturningUsers);
        int totalUsers = matchingItems.Sum(item => item.TotalUsers);

        return (newUsers, returningUsers, totalUsers);
    }

    /// <summary>
    /// The returning rate is returning divided by total, rounded to 4 places away from zero, for
    /// example 37 of 120 gives 0.3083. A zero total yields 0 instead of a division error.
    /// </summary>
    private static RetentionUserMixSummaryModel CreateUserMixSummary(
        IEnumerable<RetentionUserMixApiItem> items,
        string dateRangeName
    )
    {
        (int newUsers, int returningUsers, int totalUsers) = CreateUserMixOverview(items, dateRangeName);

        return new RetentionUserMixSummaryModel
        {
            NewUsers = newUsers,
            ReturningUsers = returningUsers,
            TotalUsers = totalUsers,
            ReturningUserRate = totalUsers == 0
                ? 0
                : Math.Round((decimal)returningUsers / totalUsers, 4, MidpointRounding.AwayFromZero)
        };
    }
    
    /// <summary>
    /// Groups rows by exact cohort name and orders each group by offset. The cohort size is taken
    /// from the offset-0 row, or from the lowest-offset row if none exists. A group always holds at
    /// least one row, so First has something to return. The finished cohorts are sorted by start
    /// date.
    /// </summary>
    private static List<RetentionCohortSeriesModel> CreateRetentionCohorts(
        IEnumerable<RetentionCohortApiItem> items,
        GscPeriodType periodType)
    {
        return items
            .GroupBy(item => item.CohortName, StringComparer.Ordinal)
            .Select(group =>
            {
                List<RetentionCohortApiItem> cohortItems = group.OrderBy(item => item.Offset).ToList();
                int totalUsers = cohortItems.FirstOrDefault(item => item.Offset == 0)?.CohortTotalUsers
                                 ?? cohortItems.First().CohortTotalUsers;

                return new RetentionCohortSeriesModel
                {
                    Name = group.Key,
                    DateRange = group.First().DateRange,
                    TotalUsers = totalUsers,
                    Retention = cohortItems.Select(item => CreateRetentionCurveItem(item, totalUsers, periodType))
                        .ToList()
                };
            })
            .OrderBy(cohort => cohort.DateRange.FromDate)
            .ToList();
    }

    /// <summary>
    /// Every point is divided by the cohort's baseline size rather than the row's own
    /// CohortTotalUsers, so all points share one denominator. For example, 50 active users against
    /// 200 gives 0.25, rounded to 4 places away from zero.
    /// </summary>
    private static RetentionCurveItemModel CreateRetentionCurveItem(
        RetentionCohortApiItem item,
        int totalUsers,
        GscPeriodType periodType)
    {
        return new RetentionCurveItemModel
        {
            Offset = item.Offset,
            DateRange = CreateRetentionOffsetDateRange(item.DateRange, item.Offset, periodType),
            CohortActiveUsers = item.CohortActiveUsers,
            CohortTotalUsers = totalUsers,
            RetentionRate = totalUsers == 0
                ? 0
                : Math.Round(item.CohortActiveUsers / (decimal)totalUsers, 4, MidpointRounding.AwayFromZero)
        };
    }

    /// <summary>
    /// Offset 0 keeps the cohort's own range. Later offsets shift the start by that many weeks,
    /// months or days and span one period: a weekly cohort starting on a Sunday at offset 2 covers
    /// the Sunday two weeks later through the following Saturday. Any period type other than weekly
    /// or monthly is treated as single days.
    /// </summary>
    private static DateRange CreateRetentionOffsetDateRange(
        DateRange cohortDateRange,
        int offset,
        GscPeriodType periodType)
    {
        if (offset == 0)
        {
            return cohortDateRange;
        }

        DateTime fromDate = periodType switch
        {
            GscPeriodType.Weekly => cohortDateRange.FromDate.AddDays(offset * 7),
            GscPeriodType.Monthly => cohortDateRange.FromDate.AddMonths(offset),
            _ => cohortDateRange.FromDate.AddDays(offset)
        };
        DateTime toDate = periodType switch
        {
            GscPeriodType.Weekly => fromDate.AddDays(6),
            GscPeriodType.Monthly => fromDate.AddMonths(1).AddDays(-1),
            _ => fromDate
        };

        return new DateRange(fromDate, toDate);
    }

    /// <summary>
    /// The offset count equals the number of periods in the chosen length: days for the day
    /// lengths, weeks for the week lengths, and months for six months. Unlisted periods fall back
    /// to 7.
    /// </summary>
    private static int GetRetentionEndOffset(
        PeriodLength period
    )
    {
        return period switch
        {
            PeriodLength.Period7Days => 7,
            PeriodLength.Period14Days => 14,
            PeriodLength.Period28Days => 28,
            PeriodLength.Period6Weeks => 6,
            PeriodLength.Period12Weeks => 12,
            PeriodLength.Period6Months => 6,
            _ => 7
        };
    }
}
