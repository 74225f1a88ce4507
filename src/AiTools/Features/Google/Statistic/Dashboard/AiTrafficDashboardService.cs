/*
 * Builds AI-assistant traffic reports for one site mapping: the overview with period comparison
 * and trend, per-source trend lines, source share, per-source performance, top landing pages and
 * top countries. Each public method runs the same sequence: await the traffic insights feature
 * check, load the site mapping, derive the date ranges from the requested period, call the
 * analytics data service with a request built from the mapping's Ga identifiers, then reshape the
 * rows into view models. Source-based reports merge raw source values through
 * AiTrafficSourceNameResolver before they aggregate, so several raw sources can become one row.
 * Every response carries the property quota reported by the analytics calls it made.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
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

internal class AiTrafficDashboardService : SeoDashboardServiceBase, IAiTrafficDashboardService
{
    /// <summary>
    /// The only dependency kept by this class; the site mapping loader, localization, admin
    /// service, license validator and options all go to the base class.
    /// </summary>
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    /// <summary>
    /// Receives every dependency from the container and hands all but the data service to the base
    /// constructor.
    /// </summary>
    public AiTrafficDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options
    )
        : base(
            siteMappingLoader,
            localizationService,
            googleAnalyticsAdminService,
            licenseValidator,
            options
        )
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
    }

    public async Task<GetAiTrafficOverviewResponse> GetAiTrafficOverviewAsync(
        GetAiTrafficOverviewInput input,
        CancellationToken cancellationToken = default
    )
    {
        // Awaited before anything else, so the feature check always runs before the site mapping
        // is read or any analytics request is sent.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId is required: calling .Value on a null nullable throws
        // InvalidOperationException instead of producing a failure response.
        Result<SiteMapping?> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetAiTrafficOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        // The period type controls the granularity of the trend buckets requested below and is
        // echoed back in the model so the client can label the points.
        GscPeriodType periodType = input.Period.GetPeriodType();
        (DateRange previousDateRange, DateRange currentDateRange) =
            await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // The task is started here but not awaited yet, so this request and the trend request
        // below run at the same time.
        Task<Result<GetAiTrafficOverviewApiResults>> overviewTask =
            _googleAnalyticsDataService.GetAiTrafficOverviewAsync(
                CreateAiTrafficOverviewApiRequest(
                    siteMappingResult.Data,
                    previousDateRange.FromDate,
                    previousDateRange.ToDate,
                    currentDateRange.FromDate,
                    currentDateRange.ToDate
                ),
                cancellationToken
            );

        // The trend covers only the current range; the previous range is used only for the summary
        // comparison.
        Task<Result<GetAiTrafficOverviewTrendApiResults>> trendTask =
            _googleAnalyticsDataService.GetAiTrafficOverviewTrendAsync(
                CreateAiTrafficOverviewTrendApiRequest(
                    siteMappingResult.Data,
                    currentDateRange.FromDate,
                    currentDateRange.ToDate,
                    periodType
                ),
                cancellationToken
            );

        // Waits for both calls to finish. If either task throws, WhenAll rethrows and no partial
        // response is built.
        await Task.WhenAll(overviewTask, trendTask);

        // Both tasks have already completed, so these awaits only unwrap their results without
        // waiting again.
        Result<GetAiTrafficOverviewApiResults> overviewResult = await overviewTask;
        Result<GetAiTrafficOverviewTrendApiResults> trendResult = await trendTask;

        // The overview failure is checked first, so when both calls fail the overview's message is
        // the one returned.
        if (overviewResult.IsFailure || overviewResult.Data == null)
        {
            return new GetAiTrafficOverviewResponse
            {
                IsSuccess = false,
                Message = overviewResult.Message,
            };
        }

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetAiTrafficOverviewResponse
            {
                IsSuccess = false,
                Message = trendResult.Message,
            };
        }

        // The keys are the range names given in CreateAiTrafficOverviewApiRequest; ordinal
        // comparison means they must match exactly, and a duplicate name would make ToDictionary
        // throw.
        Dictionary<string, AiTrafficOverviewMetricsApiItem> metricsByDateRange =
            overviewResult.Data.MetricsByDateRange.ToDictionary(
                item => item.DateRangeName,
                StringComparer.Ordinal
            );

        // A missing range leaves the metrics null, and CreateMetrics passes that null on to the
        // mapper instead of failing here.
        metricsByDateRange.TryGetValue("current", out AiTrafficOverviewMetricsApiItem? currentMetrics);
        metricsByDateRange.TryGetValue("previous", out AiTrafficOverviewMetricsApiItem? previousMetrics);

        // Two analytics calls were made, so both quota reports are collected and merged into a
        // single PropertyQuota for the response.
        List<GoogleAnalyticsDataApiResults> propertyQuotaSources = new()
        {
            overviewResult.Data,
            trendResult.Data,
        };

        return new GetAiTrafficOverviewResponse
        {
            Data = new AiTrafficOverviewModel
            {
                CurrencyCode = overviewResult.Data.CurrencyCode,
                Current = CreateMetrics(currentMetrics),
                Previous = CreateMetrics(previousMetrics),
                Trend = CreateTrend(trendResult.Data.Items),
                PeriodType = periodType,
            },
            PropertyQuota = MergePropertyQuotas(propertyQuotaSources.ToArray()),
        };
    }

    /// <summary>
    /// Returns one time series per resolved source for a single chosen metric over the current
    /// range, ordered by the metric's total.
    /// </summary>
    public async Task<GetAiTrafficSourceTrendResponse> GetAiTrafficSourceTrendAsync(
        GetAiTrafficSourceTrendInput input,
        CancellationToken cancellationToken = default
    )
    {
        // The feature check runs before any input validation, the same as in the other reports.
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping?> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetAiTrafficSourceTrendResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        // The metric is checked against the allowed list before any analytics call, so an unknown
        // metric costs no quota and the message lists the accepted values.
        if (string.IsNullOrWhiteSpace(input.Metric)
            || !GoogleAnalyticsConstants.Metrics.AiTrafficSourceMetricFields.Contains(input.Metric))
        {
            return new GetAiTrafficSourceTrendResponse
            {
                IsSuccess = false,
                Message =
                    $"Metric must be one of: {string.Join(", ", GoogleAnalyticsConstants.Metrics.AiTrafficSourceMetricFields)}.",
            };
        }

        // Only the current range matters here; the previous range from the tuple is thrown away.
        GscPeriodType periodType = input.Period.GetPeriodType();
        (_, DateRange currentDateRange) =
            await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // The limit goes to the analytics request as given; this method does not trim the sources
        // itself.
        Result<GetAiTrafficSourceTrendApiResults> result = await _googleAnalyticsDataService.GetAiTrafficSourceTrendAsync(
            CreateAiTrafficSourceTrendApiRequest(
                siteMappingResult.Data,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                periodType,
                input.Metric,
                input.Limit
            ),
            cancellationToken
        );

        if (result.IsFailure || result.Data == null)
        {
            return new GetAiTrafficSourceTrendResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Rows are grouped by resolved name, so two raw sources that resolve to the same name
        // become one series. The total for the metric decides the order (largest first, ties by
        // ordinal name), and is then dropped from the model.
        List<AiTrafficSourceTrendItemModel> sources = result.Data.Items
            .GroupBy(item => AiTrafficSourceNameResolver.Resolve(item.Source))
            .Select(group => new
            {
                Source = group.Key,
                TotalValue = AggregateAiTrafficSourceTrendMetric(group, input.Metric),
                Points = CreateSourceTrendPoints(group, input.Metric),
            })
            .OrderByDescending(source => source.TotalValue)
            .ThenBy(source => source.Source, StringComparer.Ordinal)
            .Select(source => new AiTrafficSourceTrendItemModel
            {
                Source = source.Source,
                Points = source.Points,
            })
            .ToList();

        // The metric passed validation above, so normalization returns it unchanged here.
        return new GetAiTrafficSourceTrendResponse
        {
            Data = new AiTrafficSourceTrendModel
            {
                Sources = sources,
                Metric = NormalizeAiTrafficSourceMetric(input.Metric),
                PeriodType = periodType,
            },
            PropertyQuota = result.Data.PropertyQuota,
        };
    }

    /// <summary>
    /// Splits current-range sessions among resolved sources, keeps the top sources up to the limit
    /// and puts the rest in an Other row.
    /// </summary>
    public async Task<GetAiTrafficSourceShareResponse> GetAiTrafficSourceShareAsync(
        GetAiTrafficSourceShareInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping?> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetAiTrafficSourceShareResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        (_, DateRange currentDateRange) =
            await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // The response supplies both the per-source rows and a separate total, and every
        // percentage below is taken against that total.
        Result<GetAiTrafficSourceShareApiResults> result = await _googleAnalyticsDataService.GetAiTrafficSourceShareAsync(
            CreateAiTrafficSourceShareApiRequest(siteMappingResult.Data, currentDateRange.FromDate, currentDateRange.ToDate),
            cancellationToken
        );

        if (result.IsFailure || result.Data == null)
        {
            return new GetAiTrafficSourceShareResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Sessions are summed per resolved name before ranking and Take, so the limit applies to
        // merged sources. A limit of zero or less gives an empty list.
        List<AiTrafficSourceShareItemModel> sources = result.Data.Items
            .GroupBy(item => AiTrafficSourceNameResolver.Resolve(item.Source))
            .Select(group => new
            {
                Source = group.Key,
                Sessions = group.Sum(item => item.Sessions),
            })
            .OrderByDescending(item => item.Sessions)
            .ThenBy(item => item.Source, StringComparer.Ordinal)
            .Take(input.Limit)
            .Select(item => new AiTrafficSourceShareItemModel
            {
                Source = item.Source,
                Sessions = item.Sessions,
                Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions),
            })
            .ToList();

        // Other covers the dropped sources plus any sessions in the total that no row accounts
        // for. Example: total 100 with A 50, B 30 and C 15 and a limit of 2 keeps A (50%) and B
        // (30%) and gives Other 20 sessions (20%). Max keeps it from going negative when the rows
        // add up to more than the total.
        int otherSessions = Math.Max(
            0,
            result.Data.TotalSessions - sources.Sum(item => item.Sessions)
        );

        // Other is only added when it has sessions, so a result that is fully covered ends at the
        // last real source.
        if (otherSessions > 0)
        {
            sources.Add(
                new AiTrafficSourceShareItemModel
                {
                    Source = "Other",
                    Sessions = otherSessions,
                    Percentage = CalculatePercentage(otherSessions, result.Data.TotalSessions),
                }
            );
        }

        return new GetAiTrafficSourceShareResponse
        {
            Data = new AiTrafficSourceShareModel
            {
                TotalSessions = result.Data.TotalSessions,
                Sources = sources,
            },
            PropertyQuota = result.Data.PropertyQuota,
        };
    }

    /// <summary>
    /// Produces one performance row per resolved source for the current range, optionally filtered
    /// by a search text.
    /// </summary>
    public async Task<GetAiTrafficSourcePerformanceResponse> GetAiTrafficSourcePerformanceAsync(
        GetAiTrafficSourcePerformanceInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping?> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetAiTrafficSourcePerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        (_, DateRange currentDateRange) =
            await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        Result<GetAiTrafficSourcePerformanceApiResults> result =
            await _googleAnalyticsDataService.GetAiTrafficSourcePerformanceAsync(
                CreateAiTrafficSourcePerformanceApiRequest(
                    siteMappingResult.Data,
                    currentDateRange.FromDate,
                    currentDateRange.ToDate
                ),
                cancellationToken
            );

        if (result.IsFailure || result.Data == null)
        {
            return new GetAiTrafficSourcePerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Counts such as sessions, key events, revenue and events add up across merged raw
        // sources. Rates and durations can't be added, so they are averaged with session weights
        // instead (see CalculateWeightedAverage).
        List<AiTrafficSourcePerformanceItemModel> rows = result.Data.Items
            .GroupBy(item => AiTrafficSourceNameResolver.Resolve(item.Source))
            .Select(group =>
            {
                // Computed once because it is returned and it is also the weight behind every
                // averaged field below.
                int sessions = group.Sum(item => item.Sessions);
                return new AiTrafficSourcePerformanceItemModel
                {
                    Source = group.Key,
                    Sessions = sessions,
                    EngagedSessions = group.Sum(item => item.EngagedSessions),
                    SessionKeyEventRate = CalculateWeightedAverage(group.Select(item => (item.SessionKeyEventRate, item.Sessions))),
                    AverageSessionDuration = CalculateWeightedAverage(group.Select(item => (item.AverageSessionDuration, item.Sessions))),
                    AverageEngagementTimePerSession = CalculateWeightedAverage(group.Select(item => (item.AverageEngagementTimePerSession, item.Sessions))),
                    BounceRate = CalculateWeightedAverage(group.Select(item => (item.BounceRate, item.Sessions))),
                    KeyEvents = group.Sum(item => item.KeyEvents),
                    PurchaseRevenue = group.Sum(item => item.PurchaseRevenue),
                    TotalRevenue = group.Sum(item => item.TotalRevenue),
                    EngagementRate = CalculateWeightedAverage(group.Select(item => (item.EngagementRate, item.Sessions))),
                    EventCount = group.Sum(item => item.EventCount),
                    EventValue = group.Sum(item => item.EventValue),
                };
            })
            .Where(item =>
                string.IsNullOrWhiteSpace(input.SearchText)
                || item.Source.Contains(input.SearchText, StringComparison.OrdinalIgnoreCase)
            )
            .ToList();

        return new GetAiTrafficSourcePerformanceResponse
        {
            Data = rows,
            CurrencyCode = result.Data.CurrencyCode,
            PropertyQuota = result.Data.PropertyQuota,
        };
    }

    /// <summary>
    /// Returns one page of landing pages with AI traffic; sorting and paging are done by the
    /// analytics query, not here.
    /// </summary>
    public async Task<GetAiTrafficTopPagesResponse> GetAiTrafficTopPagesAsync(
        GetAiTrafficTopPagesInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping?> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetAiTrafficTopPagesResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        (_, DateRange currentDateRange) =
            await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // The whole input is passed in so the builder can read the sort and paging settings.
        Result<GetAiTrafficTopPagesApiResults> result = await _googleAnalyticsDataService.GetAiTrafficTopPagesAsync(
            CreateAiTrafficTopPagesApiRequest(
                siteMappingResult.Data,
                currentDateRange.FromDate,
                currentDateRange.ToDate,
                input
            ),
            cancellationToken
        );

        if (result.IsFailure || result.Data == null)
        {
            return new GetAiTrafficTopPagesResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Rows are mapped one to one with no regrouping. Percentage is each page's share of the
        // total sessions for the whole range, not of this page of rows.
        return new GetAiTrafficTopPagesResponse
        {
            Data = result.Data.Items
                .Select(item => new AiTrafficTopPageItemModel
                {
                    LandingPage = item.LandingPage,
                    Sessions = item.Sessions,
                    EngagedSessions = item.EngagedSessions,
                    SessionKeyEventRate = item.SessionKeyEventRate,
                    AverageSessionDuration = item.AverageSessionDuration,
                    AverageEngagementTimePerSession = item.AverageEngagementTimePerSession,
                    BounceRate = item.BounceRate,
                    KeyEvents = item.KeyEvents,
                    PurchaseRevenue = item.PurchaseRevenue,
                    TotalRevenue = item.TotalRevenue,
                    EngagementRate = item.EngagementRate,
                    EventCount = item.EventCount,
                    EventValue = item.EventValue,
                    Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions),
                })
                .ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            PropertyQuota = result.Data.PropertyQuota,
        };
    }

    /// <summary>
    /// Returns countries with AI traffic for the current range; unlike top pages it has no paging,
    /// sorting or limit in the request.
    /// </summary>
    public async Task<GetAiTrafficTopCountriesResponse> GetAiTrafficTopCountriesAsync(
        GetAiTrafficTopCountriesInput input,
        CancellationToken cancellationToken = default
    )
    {
        await EnsureTrafficInsightsFeatureAsync();

        Result<SiteMapping?> siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetAiTrafficTopCountriesResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message,
            };
        }

        (_, DateRange currentDateRange) =
            await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        Result<GetAiTrafficTopCountriesApiResults> result =
            await _googleAnalyticsDataService.GetAiTrafficTopCountriesAsync(
                CreateAiTrafficTopCountriesApiRequest(
                    siteMappingResult.Data,
                    currentDateRange.FromDate,
                    currentDateRange.ToDate
                ),
                cancellationToken
            );

        if (result.IsFailure || result.Data == null)
        {
            return new GetAiTrafficTopCountriesResponse
            {
                IsSuccess = false,
                Message = result.Message,
            };
        }

        // Rows are mapped one to one, and each percentage is against the response's total
        // sessions, so the shares of a partial list can add up to less than 100.
        return new GetAiTrafficTopCountriesResponse
        {
            Data = result.Data.Items
                .Select(item => new AiTrafficTopCountryItemModel
                {
                    Country = item.Country,
                    Sessions = item.Sessions,
                    EngagedSessions = item.EngagedSessions,
                    SessionKeyEventRate = item.SessionKeyEventRate,
                    AverageSessionDuration = item.AverageSessionDuration,
                    AverageEngagementTimePerSession = item.AverageEngagementTimePerSession,
                    BounceRate = item.BounceRate,
                    KeyEvents = item.KeyEvents,
                    PurchaseRevenue = item.PurchaseRevenue,
                    TotalRevenue = item.TotalRevenue,
                    EngagementRate = item.EngagementRate,
                    EventCount = item.EventCount,
                    EventValue = item.EventValue,
                    Percentage = CalculatePercentage(item.Sessions, result.Data.TotalSessions),
                })
                .ToList(),
            PropertyQuota = result.Data.PropertyQuota,
        };
    }

    /// <summary>
    /// The previous range is listed first and the current range second; the names "previous" and
    /// "current" are the keys GetAiTrafficOverviewAsync looks up, so they have to stay in step with
    /// it.
    /// </summary>
    private static GetAiTrafficOverviewApiRequest CreateAiTrafficOverviewApiRequest(
        SiteMapping siteMapping,
        DateTime previousStartDate,
        DateTime previousEndDate,
        DateTime currentStartDate,
        DateTime currentEndDate
    )
    {
        return new GetAiTrafficOverviewApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRanges = new[]
            {
                CreateNamedDateRange(previousStartDate, previousEndDate, "previous"),
                CreateNamedDateRange(currentStartDate, currentEndDate, "current"),
            },
        };
    }

    /// <summary>
    /// Asks for the current range split into buckets by period type; the result feeds CreateTrend.
    /// </summary>
    private static GetAiTrafficOverviewTrendApiRequest CreateAiTrafficOverviewTrendApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GscPeriodType periodType
    )
    {
        return new GetAiTrafficOverviewTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            PeriodType = periodType,
        };
    }

    /// <summary>
    /// Passes the validated metric and the caller's limit through to the query unchanged.
    /// </summary>
    private static GetAiTrafficSourceTrendApiRequest CreateAiTrafficSourceTrendApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GscPeriodType periodType,
        string metric,
        int limit
    )
    {
        return new GetAiTrafficSourceTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            PeriodType = periodType,
            Metric = metric,
            Limit = limit,
        };
    }

    private static GetAiTrafficSourceShareApiRequest CreateAiTrafficSourceShareApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate
    )
    {
        return new GetAiTrafficSourceShareApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
        };
    }

    private static GetAiTrafficSourcePerformanceApiRequest CreateAiTrafficSourcePerformanceApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate
    )
    {
        return new GetAiTrafficSourcePerformanceApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
        };
    }

    /// <summary>
    /// Converts the input's sort and paging into query terms: Take becomes Limit and Skip becomes
    /// Offset, so paging happens on the analytics side.
    /// </summary>
    private static GetAiTrafficTopPagesApiRequest CreateAiTrafficTopPagesApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GetAiTrafficTopPagesInput input
    )
    {
        return new GetAiTrafficTopPagesApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            SortBy = ResolveTopPagesSortField(input.SortBy),
            SortDesc = input.SortDesc,
            Limit = input.Take,
            Offset = input.Skip,
        };
    }

    /// <summary>
    /// Percentage is computed locally from sessions and can't be sent as a query field, so it is
    /// mapped to sessions, which gives the same order because every page shares one total. A blank
    /// value also falls back to sessions, and any other value passes through with its original
    /// casing.
    /// </summary>
    internal static string ResolveTopPagesSortField(string sortBy)
    {
        return string.IsNullOrWhiteSpace(sortBy) || string.Equals(sortBy, "percentage", StringComparison.OrdinalIgnoreCase)
            ? "sessions"
            : sortBy;
    }

    private static GetAiTrafficTopCountriesApiRequest CreateAiTrafficTopCountriesApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate
    )
    {
        return new GetAiTrafficTopCountriesApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
        };
    }

    /// <summary>
    /// Fills a fresh model from one date range's metrics; the argument can be null when that range
    /// was missing from the response.
    /// </summary>
    private static AiTrafficOverviewMetricsModel CreateMetrics(AiTrafficOverviewMetricsApiItem? metrics)
    {
        return TrafficOverviewMetricsModelMapper.Populate(
            new AiTrafficOverviewMetricsModel(),
            metrics
        );
    }

    /// <summary>
    /// Sorting by FromDate makes the points chronological whatever order the API returns them in,
    /// and ToList builds the result once for the response.
    /// </summary>
    private static IEnumerable<AiTrafficOverviewTrendItemModel> CreateTrend(
        IEnumerable<AiTrafficOverviewTrendApiItem> metrics
    )
    {
        return metrics.OrderBy(metric => metric.DateRange.FromDate)
            .Select(metric =>
                TrafficOverviewMetricsModelMapper.Populate(
                    new AiTrafficOverviewTrendItemModel
                    {
                        DateRange = metric.DateRange,
                        Date = metric.Date,
                    },
                    metric
                )
            )
            .ToList();
    }

    /// <summary>
    /// Within one source group, rows are merged by the calendar day of FromDate, because several
    /// raw sources for the same name each bring their own row for the same bucket. The DateRange
    /// and Date labels are taken from the first row of each day.
    /// </summary>
    private static IEnumerable<AiTrafficSourceTrendPointModel> CreateSourceTrendPoints(
        IEnumerable<AiTrafficSourceTrendApiItem> items,
        string metric
    )
    {
        return items
            .GroupBy(item => item.DateRange.FromDate.Date)
            .OrderBy(group => group.Key)
            .Select(group => new AiTrafficSourceTrendPointModel
            {
                DateRange = group.First().DateRange,
                Date = group.First().Date,
                Value = AggregateAiTrafficSourceTrendMetric(group, metric),
            })
            .ToList();
    }

    /// <summary>
    /// Metrics outside the session-weighted list are plain sums. Weighted metrics become a
    /// session-weighted mean, for example 0.4 over 10 sessions and 0.1 over 30 gives (4 + 3) / 40 =
    /// 0.175.
    /// </summary>
    private static decimal AggregateAiTrafficSourceTrendMetric(
        IEnumerable<AiTrafficSourceTrendApiItem> items,
        string metric
    )
    {
        // Materialized once because the weighted branch goes over the rows twice.
        List<AiTrafficSourceTrendApiItem> itemList = items.ToList();

        if (!GoogleAnalyticsConstants.Metrics.AiTrafficSourceSessionWeightedFields.Contains(metric))
        {
            return itemList.Sum(item => item.Value);
        }

        int totalSessions = itemList.Sum(item => item.Sessions);
        // With no sessions there is nothing to weight by, so zero is returned instead of dividing
        // by zero.
        if (totalSessions == 0)
        {
            return 0m;
        }

        return itemList.Sum(item => item.Value * item.Sessions) / totalSessions;
    }

    /// <summary>
    /// A null or unknown metric falls back to "sessions"; null is replaced with an empty string so
    /// the lookup gets a real value.
    /// </summary>
    private static string NormalizeAiTrafficSourceMetric(string metric)
    {
        return GoogleAnalyticsConstants.Metrics.AiTrafficSourceMetricFields.Contains(metric ?? string.Empty)
            ? metric!
            : "sessions";
    }

    /// <summary>
    /// Returns a 0 to 100 share rounded to two decimals with halves rounded up, so 1 of 800
    /// sessions gives 0.125, reported as 0.13, and 1 of 3 gives 33.33. A zero total returns 0
    /// instead of throwing.
    /// </summary>
    private static decimal CalculatePercentage(int sessions, int totalSessions)
    {
        return totalSessions == 0
            ? 0m
            : decimal.Round((decimal)sessions / totalSessions * 100m, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Computes the mean weighted by session counts. Example: rates of 0.5 over 100 sessions and
    /// 0.2 over 300 give (50 + 60) / 400 = 0.275.
    /// </summary>
    private static decimal CalculateWeightedAverage(
        IEnumerable<(decimal Value, int Weight)> values
    )
    {
        // Materialized once because the rows are summed twice, once for the weights and once for
        // the weighted values.
        List<(decimal Value, int Weight)> valueList = values.ToList();
        // Weights are summed as decimal so large session totals stay in decimal arithmetic for the
        // division.
        decimal totalWeight = valueList.Sum(value => (decimal)value.Weight);
        // An empty group or all-zero weights returns 0 instead of dividing by zero.
        if (totalWeight == 0m)
        {
            return 0m;
        }

        return valueList.Sum(value => value.Value * value.Weight) / totalWeight;
    }
}
