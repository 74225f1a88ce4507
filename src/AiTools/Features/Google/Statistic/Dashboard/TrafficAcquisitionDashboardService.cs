/*
 * Serves the traffic dashboard endpoints. Each public method awaits the feature check, loads the
 * site mapping by id, derives date ranges from the requested period, builds a request for the
 * analytics data service and maps its result into a dashboard response. A failed mapping lookup or
 * a failed data service call ends the method early with IsSuccess false and the upstream message,
 * so no partial data is returned. The private static builders copy the same property and account
 * fields from the site mapping into every request. The Normalize helpers replace blank or unknown
 * metric, sort and filter values before these reach a request or a response.
 */
using Dorvatix.CMS.AiAssistant;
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

/// <summary>
/// Members used here but not declared here, such as GetSiteMappingAsync,
/// GetGa4DateRangesFromPeriodLengthAsync, CalculateTopSourcePercentage and MergePropertyQuotas,
/// come from SeoDashboardServiceBase. Every public method calls them in the same order: feature
/// check, mapping lookup, date ranges.
/// </summary>
internal class TrafficAcquisitionDashboardService : SeoDashboardServiceBase, ITrafficAcquisitionDashboardService
{
    /// <summary>
    /// The only dependency this class keeps for itself. All analytics queries go through it, while
    /// the other constructor arguments go to the base class.
    /// </summary>
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    /// <summary>
    /// Five of the six injected services are forwarded unchanged to the base constructor, which
    /// runs before the field assignment below.
    /// </summary>
    public TrafficAcquisitionDashboardService(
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

    /// <summary>
    /// Returns previous-versus-current totals and a trend series for the current range, optionally
    /// narrowed to one channel group. It is the only method that issues two analytics queries for
    /// one response.
    /// </summary>
    public async Task<GetTrafficAcquisitionOverviewResponse> GetTrafficAcquisitionOverviewAsync(
        GetTrafficAcquisitionOverviewInput input,
        CancellationToken cancellationToken = default)
    {
        // Awaited before anything else, so a call without the feature does no site-mapping or
        // analytics work. How a missing feature is reported is decided in the base class.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId is nullable on the input. The null-forgiving operator only silences the
        // compiler, so a missing id still throws InvalidOperationException at .Value instead of
        // returning a failure response.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        // A failed result and a successful result without data are both treated as failure, so
        // later steps can use siteMappingResult.Data without further null checks.
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionOverviewResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // Computed once, sent with the trend request and echoed in the response, so the response
        // names the period type the trend was queried with.
        var periodType = input.Period.GetPeriodType();
        // Only this method uses the previous range; the other methods discard it with the discard
        // pattern.
        var (previousRange, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);

        // Both tasks are created before either is awaited, so the two analytics queries run
        // concurrently. The request builders themselves run synchronously at this point.
        var overviewTask = _googleAnalyticsDataService.GetTrafficAcquisitionOverviewAsync(
            CreateOverviewRequest(siteMappingResult.Data, previousRange, currentRange, input.ChannelGroup),
            cancellationToken);
        var trendTask = _googleAnalyticsDataService.GetTrafficAcquisitionOverviewTrendAsync(
            CreateOverviewTrendRequest(siteMappingResult.Data, currentRange, periodType, input.ChannelGroup),
            cancellationToken);

        // If either task throws, the await rethrows and no response is built. The two awaits below
        // only read tasks that have already completed.
        await Task.WhenAll(overviewTask, trendTask);

        var result = await overviewTask;
        var trendResult = await trendTask;

        // The overview result is checked first, so when both queries fail only the overview
        // message reaches the caller.
        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionOverviewResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // A trend failure discards an overview result that succeeded, so the caller never receives
        // half a response.
        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetTrafficAcquisitionOverviewResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // The quota data of both queries is merged because two requests fed this response.
        // Previous and Current are picked by ordinal match on the names set in
        // CreateOverviewRequest. A range with no matching row passes null to CreateOverviewMetrics
        // rather than failing.
        return new GetTrafficAcquisitionOverviewResponse
        {
            PropertyQuota = MergePropertyQuotas(result.Data, trendResult.Data),
            Data = new TrafficAcquisitionOverviewModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Previous = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item =>
                    string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal))),
                Current = CreateOverviewMetrics(result.Data.Items.FirstOrDefault(item =>
                    string.Equals(item.DateRangeName, "current", StringComparison.Ordinal))),
                Trend = CreateOverviewTrend(trendResult.Data.Items),
                PeriodType = periodType,
                AppliedChannelGroup = NormalizeFilterValue(input.ChannelGroup)
            }
        };
    }

    /// <summary>
    /// Returns a per-hour breakdown of one metric over the current range only; no previous-range
    /// comparison is made.
    /// </summary>
    public async Task<GetTrafficTimeDistributionResponse> GetTrafficTimeDistributionAsync(
        GetTrafficTimeDistributionInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficTimeDistributionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // Normalized once and used in both the request and the response, so the reported Metric
        // always equals the one queried. Null or unknown names become sessions.
        var metric = NormalizeTrafficTimeDistributionMetric(input.Metric);
        var result = await _googleAnalyticsDataService.GetTrafficTimeDistributionAsync(
            CreateTrafficTimeDistributionRequest(siteMappingResult.Data, currentRange, metric),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficTimeDistributionResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Days counts both ends of the range. Example: from day one to day seven gives 6 + 1 = 7,
        // and equal start and end gives 0 + 1 = 1. Math.Max keeps the result at least 1 even if
        // the end precedes the start. TimeSpan.Days drops partial days.
        return new GetTrafficTimeDistributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficTimeDistributionModel
            {
                Period = new TrafficTimeDistributionPeriodModel
                {
                    StartDate = currentRange.FromDate,
                    EndDate = currentRange.ToDate,
                    Days = Math.Max(1, (currentRange.ToDate - currentRange.FromDate).Days + 1)
                },
                Metric = metric,
                Items = result.Data.Items
                    .Select(item => new TrafficTimeDistributionItemModel
                    {
                        Hour = item.Hour,
                        TotalValue = item.TotalValue,
                        AveragePerDay = item.AveragePerDay
                    })
                    .ToList()
            }
        };
    }

    /// <summary>
    /// Returns a per-date series in which each point lists one metric's value for each channel
    /// group, over the current range only.
    /// </summary>
    public async Task<GetTrafficAcquisitionChannelTrendResponse> GetTrafficAcquisitionChannelTrendAsync(
        GetTrafficAcquisitionChannelTrendInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionChannelTrendResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var periodType = input.Period.GetPeriodType();
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // Metric and Limit are passed raw. The builder normalizes the metric, and the response
        // normalizes it again with the same function, so both report the same metric name.
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionChannelOverviewTrendAsync(
            CreateChannelOverviewTrendRequest(siteMappingResult.Data, currentRange, periodType, input.Metric, input.Limit),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionChannelTrendResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Points and channels are projected one to one in the order the data service returned
        // them. An empty item list yields an empty Trend, not a failure.
        return new GetTrafficAcquisitionChannelTrendResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficAcquisitionChannelTrendModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Trend = result.Data.Items.Select(item => new TrafficAcquisitionChannelTrendItemModel
                {
                    DateRange = item.DateRange,
                    Date = item.Date,
                    Channels = item.Channels.Select(channel => new TrafficAcquisitionChannelTrendMetricsModel
                    {
                        ChannelGroup = channel.ChannelGroup,
                        Value = channel.Value
                    }).ToList()
                }).ToList(),
                Metric = NormalizeTrafficAcquisitionMetric(input.Metric),
                PeriodType = periodType
            }
        };
    }

    /// <summary>
    /// Works like the channel trend, but each point lists source and medium pairs and can be
    /// filtered to one channel group.
    /// </summary>
    public async Task<GetTrafficAcquisitionSourceMediumTrendResponse> GetTrafficAcquisitionSourceMediumTrendAsync(
        GetTrafficAcquisitionSourceMediumTrendInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionSourceMediumTrendResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var periodType = input.Period.GetPeriodType();
        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // The builder takes channelGroup before metric, and both are strings. Swapping these
        // positional arguments would still compile but would send the metric as a channel filter.
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionSourceMediumOverviewTrendAsync(
            CreateSourceMediumOverviewTrendRequest(siteMappingResult.Data, currentRange, periodType, input.ChannelGroup, input.Limit, input.Metric),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionSourceMediumTrendResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // AppliedChannelGroup echoes the trimmed filter, or null when none was given, so the
        // client can show which filter was applied.
        return new GetTrafficAcquisitionSourceMediumTrendResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficAcquisitionSourceMediumTrendModel
            {
                CurrencyCode = result.Data.CurrencyCode,
                Trend = result.Data.Items.Select(item => new TrafficAcquisitionSourceMediumTrendItemModel
                {
                    DateRange = item.DateRange,
                    Date = item.Date,
                    SourceMediums = item.SourceMediums.Select(sourceMedium => new TrafficAcquisitionSourceMediumTrendMetricsModel
                    {
                        Source = sourceMedium.Source,
                        Medium = sourceMedium.Medium,
                        Value = sourceMedium.Value
                    }).ToList()
                }).ToList(),
                Metric = NormalizeTrafficAcquisitionMetric(input.Metric),
                AppliedChannelGroup = NormalizeFilterValue(input.ChannelGroup),
                PeriodType = periodType
            }
        };
    }

    /// <summary>
    /// Returns one page of channel-group rows together with a total row. Sorting, searching and
    /// paging are passed to the data service rather than done here.
    /// </summary>
    public async Task<GetTrafficAcquisitionChannelPerformanceResponse> GetTrafficAcquisitionChannelPerformanceAsync(
        GetTrafficAcquisitionChannelPerformanceInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionChannelPerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // The builder turns the input's Skip and Take into Offset and Limit and restricts SortBy
        // to accepted fields.
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionChannelPerformanceAsync(
            CreateChannelPerformanceRequest(siteMappingResult.Data, currentRange, input),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionChannelPerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // The total is mapped with the same mapper as the page rows, so both carry the same metric
        // fields.
        var total = TrafficPerformanceMetricsModelMapper.Populate(new TrafficAcquisitionPerformanceMetricsModel(), result.Data.Total);

        // Pagination is built from RowCount reported by the data service rather than from
        // Items.Count, so the page count reflects the whole result and not only this page.
        return new GetTrafficAcquisitionChannelPerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = result.Data.Items.Select(item => TrafficPerformanceMetricsModelMapper.Populate(new TrafficAcquisitionChannelPerformanceItemModel
            {
                ChannelGroup = item.ChannelGroup
            }, item)).ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            CurrencyCode = result.Data.CurrencyCode,
            Total = total
        };
    }

    /// <summary>
    /// Follows the same paging flow as the channel table, but rows are keyed by source and medium
    /// and can also be filtered by channel group.
    /// </summary>
    public async Task<GetTrafficAcquisitionSourceMediumPerformanceResponse> GetTrafficAcquisitionSourceMediumPerformanceAsync(
        GetTrafficAcquisitionSourceMediumPerformanceInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionSourceMediumPerformanceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionSourceMediumPerformanceAsync(
            CreateSourceMediumPerformanceRequest(siteMappingResult.Data, currentRange, input),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionSourceMediumPerformanceResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        var total = TrafficPerformanceMetricsModelMapper.Populate(new TrafficAcquisitionPerformanceMetricsModel(), result.Data.Total);

        return new GetTrafficAcquisitionSourceMediumPerformanceResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = result.Data.Items.Select(item => TrafficPerformanceMetricsModelMapper.Populate(new TrafficAcquisitionSourceMediumPerformanceItemModel
            {
                Source = item.Source,
                Medium = item.Medium
            }, item)).ToList(),
            Pagination = input.ToPaginationData(result.Data.RowCount),
            CurrencyCode = result.Data.CurrencyCode,
            AppliedChannelGroup = NormalizeFilterValue(input.ChannelGroup),
            Total = total
        };
    }

    /// <summary>
    /// Returns the top source/medium pairs by sessions with their shares. An Other row is appended
    /// for sessions that fall outside the returned pairs.
    /// </summary>
    public async Task<GetTrafficAcquisitionSourceMediumDistributionResponse> GetTrafficAcquisitionSourceMediumDistributionAsync(
        GetTrafficAcquisitionSourceMediumDistributionInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionSourceMediumDistributionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // The request is built inline rather than through a helper. It carries both the Limit and
        // the trimmed channel-group filter.
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionSourceMediumDistributionAsync(
            new GetTrafficAcquisitionSourceMediumDistributionApiRequest
            {
                SiteMappingId = siteMappingResult.Data.Id,
                UserId = siteMappingResult.Data.GaCmsUserId,
                Email = siteMappingResult.Data.GaEmail,
                PropertyId = siteMappingResult.Data.GaPropertyId,
                DataStreamId = siteMappingResult.Data.GaDataStreamId,
                CountryId = siteMappingResult.Data.GaCountryId,
                DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
                Limit = input.Limit,
                ChannelGroup = NormalizeFilterValue(input.ChannelGroup)
            },
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionSourceMediumDistributionResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // Each share is taken against TotalSessions from the service, not against the sum of the
        // returned items. The items alone therefore cover less than the whole when sessions fall
        // outside the top pairs.
        var items = result.Data.Items
            .Select(item => new TrafficAcquisitionSourceMediumDistributionItemModel
            {
                Source = item.Source,
                Medium = item.Medium,
                Sessions = item.Sessions,
                Percentage = CalculateTopSourcePercentage(item.Sessions, result.Data.TotalSessions)
            })
            .ToList();

        // Example: TotalSessions 100 and items of 50, 30 and 10 give an Other row of 100 - 90 =
        // 10. When the items add up to the total or more, Math.Max clamps the remainder to 0 and
        // no Other row is added.
        var othersSessions = Math.Max(0, result.Data.TotalSessions - items.Sum(item => item.Sessions));
        if (othersSessions > 0)
        {
            // The Other row has no Medium and is always last, after the items in service order.
            items.Add(new TrafficAcquisitionSourceMediumDistributionItemModel
            {
                Source = "Other",
                Sessions = othersSessions,
                Percentage = CalculateTopSourcePercentage(othersSessions, result.Data.TotalSessions)
            });
        }

        return new GetTrafficAcquisitionSourceMediumDistributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficAcquisitionSourceMediumDistributionModel
            {
                TotalSessions = result.Data.TotalSessions,
                Items = items
            }
        };
    }

    /// <summary>
    /// Returns channel-group session shares with the same Other remainder. This query is not
    /// filtered by channel group and calls GetTrafficSourcesAsync.
    /// </summary>
    public async Task<GetTrafficAcquisitionChannelDistributionResponse> GetTrafficAcquisitionChannelDistributionAsync(
        GetTrafficAcquisitionChannelDistributionInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionChannelDistributionResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetTrafficSourcesAsync(
            new GetTrafficSourcesApiRequest
            {
                SiteMappingId = siteMappingResult.Data.Id,
                UserId = siteMappingResult.Data.GaCmsUserId,
                Email = siteMappingResult.Data.GaEmail,
                PropertyId = siteMappingResult.Data.GaPropertyId,
                DataStreamId = siteMappingResult.Data.GaDataStreamId,
                CountryId = siteMappingResult.Data.GaCountryId,
                DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
                Limit = input.Limit
            },
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionChannelDistributionResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // The service's Channel field becomes ChannelGroup in the response model.
        var items = result.Data.Items
            .Select(item => new TrafficAcquisitionChannelDistributionItemModel
            {
                ChannelGroup = item.Channel,
                Sessions = item.Sessions,
                Percentage = CalculateTopSourcePercentage(item.Sessions, result.Data.TotalSessions)
            })
            .ToList();

        // Same remainder rule as the source/medium distribution. Example: a total of 200 with
        // listed channels summing to 200 leaves 0, so the list stays as returned.
        var othersSessions = Math.Max(0, result.Data.TotalSessions - items.Sum(item => item.Sessions));
        if (othersSessions > 0)
        {
            items.Add(new TrafficAcquisitionChannelDistributionItemModel
            {
                ChannelGroup = "Other",
                Sessions = othersSessions,
                Percentage = CalculateTopSourcePercentage(othersSessions, result.Data.TotalSessions)
            });
        }

        return new GetTrafficAcquisitionChannelDistributionResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficAcquisitionChannelDistributionModel
            {
                TotalSessions = result.Data.TotalSessions,
                Items = items
            }
        };
    }

    /// <summary>
    /// Returns the top referral sources with each one's share of all referral sessions in the
    /// current range.
    /// </summary>
    public async Task<GetTrafficAcquisitionTopReferrersResponse> GetTrafficAcquisitionTopReferrersAsync(
        GetTrafficAcquisitionTopReferrersInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionTopReferrersResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // The referrer and search engine builders take separate start and end dates instead of a
        // DateRange.
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionTopReferrersAsync(
            CreateTopReferrersRequest(
                siteMappingResult.Data,
                currentRange.FromDate,
                currentRange.ToDate,
                input.Limit),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionTopReferrersResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        // No Other row is added here, so the listed percentages can add up to less than the whole
        // when referrals come from more sources than were returned.
        return new GetTrafficAcquisitionTopReferrersResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficAcquisitionTopReferrersModel
            {
                TotalReferralSessions = result.Data.TotalReferralSessions,
                Referrers = result.Data.Referrers.Select(referrer => new TrafficAcquisitionTopReferrerItemModel
                {
                    Source = referrer.Source,
                    Sessions = referrer.Sessions,
                    Percentage = CalculateTopSourcePercentage(referrer.Sessions, result.Data.TotalReferralSessions)
                }).ToList()
            }
        };
    }

    /// <summary>
    /// Mirrors the top referrers method, with shares taken against TotalOrganicSearchSessions and
    /// no Other row.
    /// </summary>
    public async Task<GetTrafficAcquisitionTopSearchEnginesResponse> GetTrafficAcquisitionTopSearchEnginesAsync(
        GetTrafficAcquisitionTopSearchEnginesInput input,
        CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId!.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTrafficAcquisitionTopSearchEnginesResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var (_, currentRange) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var result = await _googleAnalyticsDataService.GetTrafficAcquisitionTopSearchEnginesAsync(
            CreateTopSearchEnginesRequest(
                siteMappingResult.Data,
                currentRange.FromDate,
                currentRange.ToDate,
                input.Limit),
            cancellationToken);

        if (result.IsFailure || result.Data == null)
        {
            return new GetTrafficAcquisitionTopSearchEnginesResponse
            {
                IsSuccess = false,
                Message = result.Message
            };
        }

        return new GetTrafficAcquisitionTopSearchEnginesResponse
        {
            PropertyQuota = result.Data.PropertyQuota,
            Data = new TrafficAcquisitionTopSearchEnginesModel
            {
                TotalOrganicSearchSessions = result.Data.TotalOrganicSearchSessions,
                SearchEngines = result.Data.SearchEngines.Select(searchEngine => new TrafficAcquisitionTopSearchEngineItemModel
                {
                    Source = searchEngine.Source,
                    Sessions = searchEngine.Sessions,
                    Percentage = CalculateTopSourcePercentage(searchEngine.Sessions, result.Data.TotalOrganicSearchSessions)
                }).ToList()
            }
        };
    }

    /// <summary>
    /// Sends both ranges in one request, each tagged with a name. The overview method picks rows by
    /// the same "previous" and "current" strings, so renaming either one here needs the same change
    /// there.
    /// </summary>
    private static GetTrafficAcquisitionOverviewApiRequest CreateOverviewRequest(
        SiteMapping siteMapping,
        DateRange previousRange,
        DateRange currentRange,
        string? channelGroup) =>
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
            ChannelGroup = NormalizeFilterValue(channelGroup)
        };

    /// <summary>
    /// Covers only the current range and passes the period type along. It applies the same trimmed
    /// channel filter as the overview request, so both queries describe the same traffic.
    /// </summary>
    private static GetTrafficAcquisitionOverviewTrendApiRequest CreateOverviewTrendRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GscPeriodType periodType,
        string? channelGroup) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
            PeriodType = periodType,
            ChannelGroup = NormalizeFilterValue(channelGroup)
        };

    /// <summary>
    /// The metric arrives already normalized by the caller and is copied unchanged.
    /// </summary>
    private static GetTrafficTimeDistributionApiRequest CreateTrafficTimeDistributionRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        string? metric)
    {
        return new GetTrafficTimeDistributionApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
            Metric = metric
        };
    }

    /// <summary>
    /// Normalizes the metric itself, so callers can pass raw input. Limit is passed through as
    /// given.
    /// </summary>
    private static GetTrafficAcquisitionChannelOverviewTrendApiRequest CreateChannelOverviewTrendRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GscPeriodType periodType,
        string? metric,
        int limit) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
            PeriodType = periodType,
            Metric = NormalizeTrafficAcquisitionMetric(metric),
            Limit = limit
        };

    /// <summary>
    /// Normalizes both the channel-group filter and the metric, so a blank filter goes out as null
    /// and an unknown metric as sessions.
    /// </summary>
    private static GetTrafficAcquisitionSourceMediumOverviewTrendApiRequest CreateSourceMediumOverviewTrendRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GscPeriodType periodType,
        string? channelGroup,
        int limit,
        string? metric) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
            PeriodType = periodType,
            ChannelGroup = NormalizeFilterValue(channelGroup),
            Limit = limit,
            Metric = NormalizeTrafficAcquisitionMetric(metric)
        };

    /// <summary>
    /// Sorting is limited to metric fields or channelGroup. Search text is trimmed, or dropped to
    /// null when blank.
    /// </summary>
    private static GetTrafficAcquisitionChannelPerformanceApiRequest CreateChannelPerformanceRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GetTrafficAcquisitionChannelPerformanceInput input) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = NormalizeChannelSortBy(input.SortBy),
            SortDesc = input.SortDesc,
            SearchText = NormalizeFilterValue(input.SearchText)
        };

    /// <summary>
    /// Adds source and medium as sort choices and adds the channel-group filter that the channel
    /// table lacks.
    /// </summary>
    private static GetTrafficAcquisitionSourceMediumPerformanceApiRequest CreateSourceMediumPerformanceRequest(
        SiteMapping siteMapping,
        DateRange currentRange,
        GetTrafficAcquisitionSourceMediumPerformanceInput input) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = currentRange.FromDate.CreateDateRange(currentRange.ToDate),
            Offset = input.Skip,
            Limit = input.Take,
            SortBy = NormalizeSourceMediumSortBy(input.SortBy),
            SortDesc = input.SortDesc,
            SearchText = NormalizeFilterValue(input.SearchText),
            ChannelGroup = NormalizeFilterValue(input.ChannelGroup)
        };

    /// <summary>
    /// Builds the DateRange from the raw start and end dates. Callers pass the current range only.
    /// </summary>
    private static GetTopReferrersApiRequest CreateTopReferrersRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        int limit) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = startDate.CreateDateRange(endDate),
            Limit = limit
        };

    /// <summary>
    /// Has the same fields as the referrer builder; only the request type differs.
    /// </summary>
    private static GetTopSearchEnginesApiRequest CreateTopSearchEnginesRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        int limit) =>
        new()
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = startDate.CreateDateRange(endDate),
            Limit = limit
        };

    /// <summary>
    /// Receives null when the overview response had no row with the requested range name. The
    /// mapper decides what an empty metrics model then holds.
    /// </summary>
    private static TrafficAcquisitionOverviewMetricsModel CreateOverviewMetrics(
        TrafficOverviewMetricsApiModel? source) =>
        TrafficOverviewMetricsModelMapper.Populate(new TrafficAcquisitionOverviewMetricsModel(), source);

    /// <summary>
    /// Each trend point keeps its date range and date and takes its metric fields from the shared
    /// overview mapper. ToList materializes the projection once, here, instead of each time the
    /// response is read.
    /// </summary>
    private static IEnumerable<TrafficAcquisitionOverviewTrendItemModel> CreateOverviewTrend(
        IEnumerable<TrafficAcquisitionOverviewTrendApiItem> items) =>
        items.Select(item => TrafficOverviewMetricsModelMapper.Populate(new TrafficAcquisitionOverviewTrendItemModel
        {
            DateRange = item.DateRange,
            Date = item.Date
        }, item)).ToList();

    /// <summary>
    /// Channel tables may sort by the channelGroup dimension as well as by any metric.
    /// </summary>
    private static string NormalizeChannelSortBy(string? sortBy) =>
        NormalizeTrafficAcquisitionSortBy(sortBy, "channelGroup");

    /// <summary>
    /// Null is turned into an empty string before the lookup, so Contains never receives null. Any
    /// value not in TrafficAcquisitionMetricFields falls back to sessions. Example: null returns
    /// sessions, and a listed metric name is returned unchanged.
    /// </summary>
    private static string NormalizeTrafficAcquisitionMetric(string? metric)
    {
        return !GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields.Contains(metric ?? string.Empty)
            ? "sessions"
            : metric!;
    }

    /// <summary>
    /// Uses the same fallback as the traffic acquisition metric but checks against
    /// TrafficTimeDistributionMetricFields, so the two endpoints can accept different metric names.
    /// </summary>
    private static string NormalizeTrafficTimeDistributionMetric(string? metric)
    {
        return !GoogleAnalyticsConstants.Metrics.TrafficTimeDistributionMetricFields.Contains(metric ?? string.Empty)
            ? "sessions"
            : metric!;
    }

    /// <summary>
    /// Source/medium tables may sort by source or medium as well as by any metric.
    /// </summary>
    private static string NormalizeSourceMediumSortBy(string? sortBy) =>
        NormalizeTrafficAcquisitionSortBy(sortBy, "source", "medium");

    /// <summary>
    /// A value is kept when it is a known metric field or one of the given dimension names;
    /// otherwise, or when blank, sessions is used. Dimension names match ordinally and sortBy is
    /// not trimmed. Example: "medium" is kept, but "Medium" or " medium" returns sessions unless
    /// the metric list holds it.
    /// </summary>
    private static string NormalizeTrafficAcquisitionSortBy(string? sortBy, params string[] dimensionSortFields)
    {
        return string.IsNullOrWhiteSpace(sortBy)
               || (!GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields.Contains(sortBy)
               && !dimensionSortFields.Contains(sortBy, StringComparer.Ordinal))
            ? "sessions"
            : sortBy;
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null, so requests carry null instead of an empty
    /// string. Other text is trimmed. Example: "  Organic Search " becomes "Organic Search".
    /// </summary>
    private static string? NormalizeFilterValue(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
