/*
 * Serves the social-traffic dashboard by turning Google Analytics 4 report rows into dashboard
 * models, one public method per widget. Every public method follows the same order: it checks the
 * traffic-insights feature, loads the site mapping, works out the date ranges from the requested
 * period, and builds an API request from the mapping's analytics identifiers. It then calls the
 * analytics data service and either returns the service's failure message or regroups the rows.
 * Rows are regrouped by resolved social network, campaign or device category, and counts are
 * summed while rate and average metrics are session-weighted. Failures come back as responses with
 * IsSuccess false rather than as exceptions.
 */
#nullable enable
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Registered as a singleton, so one instance serves every request; all per-call data stays in
/// locals and only the injected service is held in a field.
/// </summary>
[ServiceConfiguration(ServiceType = typeof(ISocialDashboardService), Lifecycle = ServiceInstanceScope.Singleton)]
internal class SocialDashboardService : SeoDashboardServiceBase, ISocialDashboardService
{
    /// <summary>
    /// The only Google Analytics data source used here; site mapping lookup, licensing, date-range
    /// calculation and quota merging come from the base class.
    /// </summary>
    private readonly IGoogleAnalyticsDataService _googleAnalyticsDataService;

    /// <summary>
    /// All dependencies except the analytics data service are handed straight to the base class,
    /// which owns the mapping, localization, admin and licensing logic.
    /// </summary>
    public SocialDashboardService(
        ISiteMappingLoader siteMappingLoader,
        IGoogleAnalyticsDataService googleAnalyticsDataService,
        ILocalizationService localizationService,
        IGoogleAnalyticsAdminService googleAnalyticsAdminService,
        LicenseValidator licenseValidator,
        DorvatixOptions options)
        : base(
            siteMappingLoader,
            localizationService,
            googleAnalyticsAdminService,
            licenseValidator,
            options)
    {
        _googleAnalyticsDataService = googleAnalyticsDataService;
    }

    /// <summary>
    /// Gets the social traffic overview for the selected period and compares it with the previous period of equal length.
    /// </summary>
    /// <param name="input">The traffic overview input.</param>
    /// <param name="cancellationToken">The token used to cancel asynchronous processing.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<GetSocialTrafficResponse> GetSocialTrafficOverviewAsync(GetSocialTrafficInput input, CancellationToken cancellationToken = default)
    {
        // The feature gate runs before the site mapping lookup and before any analytics call, so a
        // blocked feature never spends property quota.
        await EnsureTrafficInsightsFeatureAsync();

        // SiteMappingId is nullable and read with Value, so callers must supply it; a missing id
        // throws InvalidOperationException before any failure response can be built.
        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetSocialTrafficResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        var periodType = input.Period.GetPeriodType();
        // The helper returns a pair; here the first element is the comparison period and the
        // second is the selected period. Both go into one metrics request, while the trend request
        // covers only the selected period.
        var (previousPeriod, currentPeriod) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // Both tasks are started before either is awaited, so the two analytics requests run
        // concurrently instead of one after the other.
        var metricsTask = _googleAnalyticsDataService.GetSocialTrafficOverviewAsync(CreateSocialTrafficOverviewApiRequest(siteMappingResult.Data, previousPeriod.FromDate, previousPeriod.ToDate, currentPeriod.FromDate, currentPeriod.ToDate), cancellationToken);
        var trendTask = _googleAnalyticsDataService.GetSocialTrafficOverviewTrendAsync(CreateSocialTrafficOverviewTrendApiRequest(siteMappingResult.Data, currentPeriod.FromDate, currentPeriod.ToDate, periodType), cancellationToken);

        // After WhenAll the tasks are complete, so the two awaits below only unwrap results and do
        // not wait again.
        await Task.WhenAll(metricsTask, trendTask);

        var metricsResult = await metricsTask;
        var trendResult = await trendTask;

        // The metrics result is checked first, so when both calls fail the caller sees the metrics
        // failure message.
        if (metricsResult.IsFailure || metricsResult.Data == null)
        {
            return new GetSocialTrafficResponse
            {
                IsSuccess = false,
                Message = metricsResult.Message
            };
        }

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetSocialTrafficResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // The rows are matched by the exact names given to the two date ranges in
        // CreateSocialTrafficOverviewApiRequest, with an ordinal comparison. Renaming a range in
        // one place without the other leaves the matching row unfound and passes null to the
        // mapper.
        var current = metricsResult.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "current", StringComparison.Ordinal));
        var previous = metricsResult.Data.Items.FirstOrDefault(item => string.Equals(item.DateRangeName, "previous", StringComparison.Ordinal));

        // Trend is left as a deferred Select, so each trend item is mapped only when the model is
        // enumerated, for example during serialization.
        var model = new SocialTrafficModel
        {
            CurrencyCode = metricsResult.Data.CurrencyCode,
            Current = TrafficOverviewMetricsModelMapper.Populate(new SocialTrafficMetricsModel(), current),
            Previous = TrafficOverviewMetricsModelMapper.Populate(new SocialTrafficMetricsModel(), previous),
            Trend = trendResult.Data.Items
                .Select(item => TrafficOverviewMetricsModelMapper.Populate(new SocialTrafficMetricsTrendItemModel
                {
                    DateRange = item.DateRange,
                    Date = item.Date
                }, item)),
            PeriodType = periodType
        };

        // IsSuccess is not set on the success path, so it keeps whatever default the response type
        // gives it; the quota reported combines what both analytics responses returned.
        return new GetSocialTrafficResponse
        {
            Data = model,
            PropertyQuota = MergePropertyQuotas(metricsResult.Data, trendResult.Data)
        };
    }

    /// <summary>
    /// Gets a generic social traffic trend grouped by acquisition network for the selected period.
    /// </summary>
    /// <param name="input">The input containing site mapping, period and trend metric.</param>
    /// <param name="cancellationToken">The token used to cancel asynchronous processing.</param>
    /// <returns>The social traffic trend response.</returns>
    public async Task<GetSocialTrafficTrendResponse> GetSocialTrafficTrendAsync(GetSocialTrafficTrendInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetSocialTrafficTrendResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // The metric is validated before any analytics call. A blank value or one outside the
        // allowed set returns a failure message that lists every allowed metric name.
        if (string.IsNullOrWhiteSpace(input.Metric) || !GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields.Contains(input.Metric))
        {
            return new GetSocialTrafficTrendResponse
            {
                IsSuccess = false,
                Message = $"Metric must be one of: {string.Join(", ", GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields)}."
            };
        }

        var metric = input.Metric;
        var periodType = input.Period.GetPeriodType();
        // Only the second element of the returned pair is used, which is the element the overview
        // method treats as the selected period; the local name does not change which range is
        // queried.
        var (_, previousPeriod) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // A single metric is requested, together with the caller's optional row limit.
        var trendResult = await _googleAnalyticsDataService.GetSocialTrafficTrendAsync(CreateSocialTrafficTrendApiRequest(siteMappingResult.Data, previousPeriod.FromDate, previousPeriod.ToDate, periodType, [metric], input.Limit), cancellationToken);

        if (trendResult.IsFailure || trendResult.Data == null)
        {
            return new GetSocialTrafficTrendResponse
            {
                IsSuccess = false,
                Message = trendResult.Message
            };
        }

        // Rows are grouped by the network name the resolver maps each source to, so several raw
        // sources can fold into one network. Within a network, rows are grouped again by the
        // calendar date of their range start, and those point groups are sorted by date ascending.
        // Each point uses the DateRange of its first row, and its value is aggregated in the same
        // way as the network total. Networks are ordered by total value, highest first, with the
        // network name breaking ties. For example, two sources that resolve to the same network on
        // the same day, with sessions 10 and 5, give one point of 15. Points stays deferred until
        // the model is read.
        var networks = trendResult.Data.Items
            .GroupBy(item => SocialNetworkNameResolver.Resolve(item.Source))
            .Select(group => new
            {
                Network = group.Key,
                TotalValue = AggregateSocialTrafficTrendMetric(group, metric),
                Points = group
                    .GroupBy(item => item.DateRange.FromDate.Date)
                    .OrderBy(items => items.Key)
                    .Select(items => new SocialTrafficTrendPointModel
                    {
                        DateRange = items.First().DateRange,
                        Date = items.Key,
                        Value = AggregateSocialTrafficTrendMetric(items, metric)
                    })
            })
            .OrderByDescending(network => network.TotalValue)
            .ThenBy(network => network.Network)
            .Select(network => new SocialTrafficNetworkTrendModel
            {
                Network = network.Network,
                Points = network.Points
            })
            .ToList();

        // The currency code is passed through unchanged so that revenue-based metrics can be
        // formatted by the client.
        var model = new SocialTrafficTrendModel
        {
            CurrencyCode = trendResult.Data.CurrencyCode,
            Metric = metric,
            Networks = networks
        };

        // A single request is made, so its quota is returned as it is, without merging.
        return new GetSocialTrafficTrendResponse
        {
            Data = model,
            PropertyQuota = trendResult.Data.PropertyQuota
        };
    }

    /// <summary>
    /// Gets social traffic grouped by mapped acquisition network for the selected period.
    /// </summary>
    /// <param name="input">The traffic by network input.</param>
    /// <param name="cancellationToken">The token used to cancel asynchronous processing.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<GetSocialTrafficByNetworkResponse> GetSocialTrafficByNetworkAsync(GetSocialTrafficByNetworkInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetSocialTrafficByNetworkResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // As in the trend method, the second element of the pair is the range that gets queried.
        var (_, previousPeriod) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var networkTrafficResult = await _googleAnalyticsDataService.GetSocialTrafficByNetworkAsync(CreateSocialTrafficByNetworkApiRequest(siteMappingResult.Data, previousPeriod.FromDate, previousPeriod.ToDate), cancellationToken);

        if (networkTrafficResult.IsFailure || networkTrafficResult.Data == null)
        {
            return new GetSocialTrafficByNetworkResponse
            {
                IsSuccess = false,
                Message = networkTrafficResult.Message
            };
        }

        // Source rows are grouped by resolved network, and all twelve metrics are aggregated for
        // each group. Counts are truncated to int by the casts, and a decimal outside the int
        // range would throw OverflowException. Networks are sorted by sessions, highest first, and
        // then by name, so two networks with equal sessions always appear in the same order.
        var networks = networkTrafficResult.Data.Items
            .GroupBy(item => SocialNetworkNameResolver.Resolve(item.Source))
            .Select(group =>
            {
                // The group is copied into a list once, and the twelve aggregate calls below
                // enumerate that copy. Weighted metrics walk it twice each, once for the session
                // weight and once for the weighted sum.
                var sources = group.ToList();

                return new SocialTrafficByNetworkItemModel
                {
                    Network = group.Key,
                    Sessions = (int)AggregateSocialTrafficMetric(sources, "sessions"),
                    EngagedSessions = (int)AggregateSocialTrafficMetric(sources, "engagedSessions"),
                    SessionKeyEventRate = AggregateSocialTrafficMetric(sources, "sessionKeyEventRate"),
                    AverageSessionDuration = AggregateSocialTrafficMetric(sources, "averageSessionDuration"),
                    AverageEngagementTimePerSession = AggregateSocialTrafficMetric(sources, "averageEngagementTimePerSession"),
                    BounceRate = AggregateSocialTrafficMetric(sources, "bounceRate"),
                    KeyEvents = (int)AggregateSocialTrafficMetric(sources, "keyEvents"),
                    PurchaseRevenue = AggregateSocialTrafficMetric(sources, "purchaseRevenue"),
                    TotalRevenue = AggregateSocialTrafficMetric(sources, "totalRevenue"),
                    EngagementRate = AggregateSocialTrafficMetric(sources, "engagementRate"),
                    EventCount = (int)AggregateSocialTrafficMetric(sources, "eventCount"),
                    EventValue = AggregateSocialTrafficMetric(sources, "eventValue")
                };
            })
            .OrderByDescending(network => network.Sessions)
            .ThenBy(network => network.Network)
            .ToList();

        // The network list is already materialized, so the model holds a fixed snapshot and not a
        // deferred query.
        var model = new SocialTrafficByNetworkModel
        {
            CurrencyCode = networkTrafficResult.Data.CurrencyCode,
            Networks = networks
        };

        return new GetSocialTrafficByNetworkResponse
        {
            Data = model,
            PropertyQuota = networkTrafficResult.Data.PropertyQuota
        };
    }

    /// <summary>
    /// Gets top social campaigns grouped by campaign and mapped acquisition network.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="cancellationToken">The token used to cancel asynchronous processing.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<GetTopSocialCampaignsResponse> GetTopSocialCampaignsAsync(GetTopSocialCampaignsInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTopSocialCampaignsResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // The second element of the period pair is queried here as well.
        var (_, previousPeriod) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var campaignTrafficResult = await _googleAnalyticsDataService.GetTopSocialCampaignsAsync(CreateTopSocialCampaignsApiRequest(siteMappingResult.Data, previousPeriod.FromDate, previousPeriod.ToDate), cancellationToken);

        if (campaignTrafficResult.IsFailure || campaignTrafficResult.Data == null)
        {
            return new GetTopSocialCampaignsResponse
            {
                IsSuccess = false,
                Message = campaignTrafficResult.Message
            };
        }

        // The grouping key is an anonymous type, which compares by value. Rows with the same
        // campaign name whose sources resolve to the same network merge into one row, while the
        // same campaign on different networks stays separate. Metrics are aggregated in the same
        // way as in the network breakdown. Ordering is by sessions descending, then campaign, then
        // network, which gives a total order whenever the keys differ.
        var campaigns = campaignTrafficResult.Data.Campaigns
            .GroupBy(item => new
            {
                item.Campaign,
                Network = SocialNetworkNameResolver.Resolve(item.Source)
            })
            .Select(group => new TopSocialCampaignItemModel
            {
                Campaign = group.Key.Campaign,
                Network = group.Key.Network,
                Sessions = (int)AggregateSocialCampaignMetric(group, "sessions"),
                EngagedSessions = (int)AggregateSocialCampaignMetric(group, "engagedSessions"),
                SessionKeyEventRate = AggregateSocialCampaignMetric(group, "sessionKeyEventRate"),
                AverageSessionDuration = AggregateSocialCampaignMetric(group, "averageSessionDuration"),
                AverageEngagementTimePerSession = AggregateSocialCampaignMetric(group, "averageEngagementTimePerSession"),
                BounceRate = AggregateSocialCampaignMetric(group, "bounceRate"),
                KeyEvents = (int)AggregateSocialCampaignMetric(group, "keyEvents"),
                PurchaseRevenue = AggregateSocialCampaignMetric(group, "purchaseRevenue"),
                TotalRevenue = AggregateSocialCampaignMetric(group, "totalRevenue"),
                EngagementRate = AggregateSocialCampaignMetric(group, "engagementRate"),
                EventCount = (int)AggregateSocialCampaignMetric(group, "eventCount"),
                EventValue = AggregateSocialCampaignMetric(group, "eventValue")
            })
            .OrderByDescending(campaign => campaign.Sessions)
            .ThenBy(campaign => campaign.Campaign)
            .ThenBy(campaign => campaign.Network)
            .ToList();

        // The campaign list is materialized, and its order is the order the client receives.
        var model = new TopSocialCampaignsModel
        {
            CurrencyCode = campaignTrafficResult.Data.CurrencyCode,
            Campaigns = campaigns
        };

        return new GetTopSocialCampaignsResponse
        {
            PropertyQuota = campaignTrafficResult.Data.PropertyQuota,
            Data = model
        };
    }

    /// <summary>
    /// Gets the most-used social landing pages for the selected period.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <param name="cancellationToken">The token used to cancel asynchronous processing.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<GetTopSocialLandingPagesResponse> GetTopSocialLandingPagesAsync(GetTopSocialLandingPagesInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetTopSocialLandingPagesResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // The landing-page breakdown also queries the second element of the period pair.
        var (_, previousPeriod) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        // The limit is passed to the analytics request unchanged; it is neither validated nor
        // clamped here.
        var limit = input.Limit;
        var landingPagesResult = await _googleAnalyticsDataService.GetTopSocialLandingPagesAsync(CreateTopSocialLandingPagesApiRequest(siteMappingResult.Data, previousPeriod.FromDate, previousPeriod.ToDate, limit), cancellationToken);

        if (landingPagesResult.IsFailure || landingPagesResult.Data == null)
        {
            return new GetTopSocialLandingPagesResponse
            {
                IsSuccess = false,
                Message = landingPagesResult.Message
            };
        }

        // No regrouping or weighting happens here: each landing page row returned by the service
        // maps to exactly one model item, field by field, and keeps the service's order.
        var model = new TopSocialLandingPagesModel
        {
            CurrencyCode = landingPagesResult.Data.CurrencyCode,
            LandingPages = landingPagesResult.Data.LandingPages.Select(landingPage => new TopSocialLandingPageItemModel
            {
                LandingPage = landingPage.LandingPage,
                Sessions = landingPage.Sessions,
                EngagedSessions = landingPage.EngagedSessions,
                SessionKeyEventRate = landingPage.SessionKeyEventRate,
                AverageSessionDuration = landingPage.AverageSessionDuration,
                AverageEngagementTimePerSession = landingPage.AverageEngagementTimePerSession,
                BounceRate = landingPage.BounceRate,
                KeyEvents = landingPage.KeyEvents,
                PurchaseRevenue = landingPage.PurchaseRevenue,
                TotalRevenue = landingPage.TotalRevenue,
                EngagementRate = landingPage.EngagementRate,
                EventCount = landingPage.EventCount,
                EventValue = landingPage.EventValue
            }).ToList()
        };

        return new GetTopSocialLandingPagesResponse
        {
            PropertyQuota = landingPagesResult.Data.PropertyQuota,
            Data = model
        };
    }

    /// <summary>
    /// Gets social traffic grouped by device category for the selected period.
    /// </summary>
    /// <param name="input">The traffic by device input.</param>
    /// <param name="cancellationToken">The token used to cancel asynchronous processing.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<GetSocialTrafficByDeviceResponse> GetSocialTrafficByDeviceAsync(GetSocialTrafficByDeviceInput input, CancellationToken cancellationToken = default)
    {
        await EnsureTrafficInsightsFeatureAsync();

        var siteMappingResult = await GetSiteMappingAsync(input.SiteMappingId.Value);
        if (siteMappingResult.IsFailure || siteMappingResult.Data == null)
        {
            return new GetSocialTrafficByDeviceResponse
            {
                IsSuccess = false,
                Message = siteMappingResult.Message
            };
        }

        // The device breakdown also queries the second element of the period pair.
        var (_, previousPeriod) = await GetGa4DateRangesFromPeriodLengthAsync(input.Period, siteMappingResult.Data, cancellationToken);
        var deviceTrafficResult = await _googleAnalyticsDataService.GetSocialTrafficByDeviceAsync(CreateSocialTrafficByDeviceApiRequest(siteMappingResult.Data, previousPeriod.FromDate, previousPeriod.ToDate), cancellationToken);

        if (deviceTrafficResult.IsFailure || deviceTrafficResult.Data == null)
        {
            return new GetSocialTrafficByDeviceResponse
            {
                IsSuccess = false,
                Message = deviceTrafficResult.Message
            };
        }

        // Rows are grouped by their raw device category, with no name resolution, so rows that
        // share a category merge. Counts are summed and rates are session-weighted as in the other
        // breakdowns. Results are sorted by sessions descending, with the category name breaking
        // ties.
        var devices = deviceTrafficResult.Data.Devices
            .GroupBy(item => item.DeviceCategory)
            .Select(group => new SocialTrafficByDeviceItemModel
            {
                DeviceCategory = group.Key,
                Sessions = (int)AggregateSocialDeviceMetric(group, "sessions"),
                EngagedSessions = (int)AggregateSocialDeviceMetric(group, "engagedSessions"),
                SessionKeyEventRate = AggregateSocialDeviceMetric(group, "sessionKeyEventRate"),
                AverageSessionDuration = AggregateSocialDeviceMetric(group, "averageSessionDuration"),
                AverageEngagementTimePerSession = AggregateSocialDeviceMetric(group, "averageEngagementTimePerSession"),
                BounceRate = AggregateSocialDeviceMetric(group, "bounceRate"),
                KeyEvents = (int)AggregateSocialDeviceMetric(group, "keyEvents"),
                PurchaseRevenue = AggregateSocialDeviceMetric(group, "purchaseRevenue"),
                TotalRevenue = AggregateSocialDeviceMetric(group, "totalRevenue"),
                EngagementRate = AggregateSocialDeviceMetric(group, "engagementRate"),
                EventCount = (int)AggregateSocialDeviceMetric(group, "eventCount"),
                EventValue = AggregateSocialDeviceMetric(group, "eventValue")
            })
            .OrderByDescending(device => device.Sessions)
            .ThenBy(device => device.DeviceCategory)
            .ToList();

        // The device list is materialized before it is placed into the model.
        var model = new SocialTrafficByDeviceModel
        {
            CurrencyCode = deviceTrafficResult.Data.CurrencyCode,
            Devices = devices
        };

        return new GetSocialTrafficByDeviceResponse
        {
            PropertyQuota = deviceTrafficResult.Data.PropertyQuota,
            Data = model
        };
    }

    /// <summary>
    /// Builds one request carrying two named ranges, comparison first and selected second, along
    /// with the mapping's analytics identity fields. The names "previous" and "current" are the
    /// keys that GetSocialTrafficOverviewAsync later searches for in the response rows.
    /// </summary>
    private static GetSocialTrafficOverviewApiRequest CreateSocialTrafficOverviewApiRequest(
        SiteMapping siteMapping,
        DateTime previousStartDate,
        DateTime previousEndDate,
        DateTime currentStartDate,
        DateTime currentEndDate)
    {
        return new GetSocialTrafficOverviewApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRanges =
            [
                CreateNamedDateRange(previousStartDate, previousEndDate, "previous"),
                CreateNamedDateRange(currentStartDate, currentEndDate, "current")
            ]
        };
    }

    /// <summary>
    /// The trend request carries a single range plus the period type, which the service receives to
    /// decide how points are split over time.
    /// </summary>
    private static GetSocialTrafficOverviewTrendApiRequest CreateSocialTrafficOverviewTrendApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GscPeriodType periodType)
    {
        return new GetSocialTrafficOverviewTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            PeriodType = periodType
        };
    }

    /// <summary>
    /// Metrics is taken as a sequence so that several fields can be requested at once; the trend
    /// method sends a one-element collection. A null limit is passed on as null.
    /// </summary>
    private static GetSocialTrafficTrendApiRequest CreateSocialTrafficTrendApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        GscPeriodType periodType,
        IEnumerable<string> metrics,
        int? limit = null)
    {
        return new GetSocialTrafficTrendApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            PeriodType = periodType,
            Metrics = metrics,
            Limit = limit
        };
    }

    /// <summary>
    /// Same identity fields as the other builders, with one unnamed date range and no limit, so row
    /// count is left to the data service.
    /// </summary>
    private static GetSocialTrafficByNetworkApiRequest CreateSocialTrafficByNetworkApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate)
    {
        return new GetSocialTrafficByNetworkApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate)
        };
    }

    /// <summary>
    /// Mirrors the network request builder; only the request type differs.
    /// </summary>
    private static GetTopSocialCampaignsApiRequest CreateTopSocialCampaignsApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate)
    {
        return new GetTopSocialCampaignsApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate)
        };
    }

    /// <summary>
    /// Unlike the network and device builders, this one carries a required int limit, which comes
    /// straight from the caller's input.
    /// </summary>
    private static GetTopSocialLandingPagesApiRequest CreateTopSocialLandingPagesApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate,
        int limit)
    {
        return new GetTopSocialLandingPagesApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate),
            Limit = limit
        };
    }

    /// <summary>
    /// Mirrors the network request builder, for the device breakdown.
    /// </summary>
    private static GetSocialTrafficByDeviceApiRequest CreateSocialTrafficByDeviceApiRequest(
        SiteMapping siteMapping,
        DateTime startDate,
        DateTime endDate)
    {
        return new GetSocialTrafficByDeviceApiRequest
        {
            SiteMappingId = siteMapping.Id,
            UserId = siteMapping.GaCmsUserId,
            Email = siteMapping.GaEmail,
            PropertyId = siteMapping.GaPropertyId,
            DataStreamId = siteMapping.GaDataStreamId,
            CountryId = siteMapping.GaCountryId,
            DateRange = DateTimeHelper.CreateDateRange(startDate, endDate)
        };
    }

    /// <summary>
    /// Metrics in the session-weighted set are averaged by session count, and all others are
    /// summed. For example, rows with 100 sessions and bounce rate 0.4, and 300 sessions and bounce
    /// rate 0.2, give (100×0.4 + 300×0.2) / 400 = 0.25, whereas their sessions sum to 400. When the
    /// total weight is zero, the result is zero rather than a division error.
    /// </summary>
    private static decimal AggregateSocialTrafficMetric(IEnumerable<SocialTrafficByNetworkApiItem> sources, string metric)
    {
        if (!GoogleAnalyticsConstants.Metrics.SocialTrafficSessionWeightedFields.Contains(metric))
        {
            return sources.Sum(source => GetSocialTrafficMetricValue(source, metric));
        }

        var totalWeight = sources.Sum(source => GetSocialTrafficMetricValue(source, "sessions"));
        return totalWeight == decimal.Zero
            ? decimal.Zero
            : sources.Sum(source => GetSocialTrafficMetricValue(source, metric) * GetSocialTrafficMetricValue(source, "sessions")) / totalWeight;
    }

    /// <summary>
    /// Applies the same sum-or-weight rule to trend rows. Both the network total and each daily
    /// point in GetSocialTrafficTrendAsync use it, so a weighted metric's total is a
    /// session-weighted average and not a sum of the daily values.
    /// </summary>
    private static decimal AggregateSocialTrafficTrendMetric(IEnumerable<SocialTrafficTrendApiItem> items, string metric)
    {
        if (!GoogleAnalyticsConstants.Metrics.SocialTrafficSessionWeightedFields.Contains(metric))
        {
            return items.Sum(item => GetSocialTrafficTrendMetricValue(item, metric));
        }

        var totalWeight = items.Sum(item => GetSocialTrafficTrendMetricValue(item, "sessions"));
        return totalWeight == decimal.Zero
            ? decimal.Zero
            : items.Sum(item => GetSocialTrafficTrendMetricValue(item, metric) * GetSocialTrafficTrendMetricValue(item, "sessions")) / totalWeight;
    }

    /// <summary>
    /// Applies the same sum-or-weight rule to campaign rows; a campaign group with zero total
    /// sessions reports zero for every weighted metric.
    /// </summary>
    private static decimal AggregateSocialCampaignMetric(IEnumerable<TopSocialCampaignApiItem> sources, string metric)
    {
        if (!GoogleAnalyticsConstants.Metrics.SocialTrafficSessionWeightedFields.Contains(metric))
        {
            return sources.Sum(source => GetSocialCampaignMetricValue(source, metric));
        }

        var totalWeight = sources.Sum(source => GetSocialCampaignMetricValue(source, "sessions"));
        return totalWeight == decimal.Zero
            ? decimal.Zero
            : sources.Sum(source => GetSocialCampaignMetricValue(source, metric) * GetSocialCampaignMetricValue(source, "sessions")) / totalWeight;
    }

    /// <summary>
    /// A metric missing from a row's value dictionary counts as zero. Such a row therefore adds
    /// nothing to a sum, and a missing sessions value gives the row zero weight in averages.
    /// </summary>
    private static decimal GetSocialTrafficMetricValue(SocialTrafficByNetworkApiItem source, string metric)
    {
        return source.Values.TryGetValue(metric, out var value)
            ? value
            : decimal.Zero;
    }

    /// <summary>
    /// Missing trend values default to zero, so absent metrics never raise an exception during
    /// aggregation.
    /// </summary>
    private static decimal GetSocialTrafficTrendMetricValue(SocialTrafficTrendApiItem item, string metric)
    {
        return item.Values.TryGetValue(metric, out var value)
            ? value
            : decimal.Zero;
    }

    /// <summary>
    /// Missing campaign values default to zero, which keeps the sums and weights defined for sparse
    /// rows.
    /// </summary>
    private static decimal GetSocialCampaignMetricValue(TopSocialCampaignApiItem source, string metric)
    {
        return source.Values.TryGetValue(metric, out var value)
            ? value
            : decimal.Zero;
    }

    /// <summary>
    /// Applies the same sum-or-weight rule to device rows. For example, two rows in one category
    /// with 50 sessions at engagement rate 0.6 and 150 sessions at 0.2 give (30 + 30) / 200 = 0.3.
    /// </summary>
    private static decimal AggregateSocialDeviceMetric(IEnumerable<SocialTrafficByDeviceApiItem> devices, string metric)
    {
        if (!GoogleAnalyticsConstants.Metrics.SocialTrafficSessionWeightedFields.Contains(metric))
        {
            return devices.Sum(device => GetSocialDeviceMetricValue(device, metric));
        }

        var totalWeight = devices.Sum(device => GetSocialDeviceMetricValue(device, "sessions"));
        return totalWeight == decimal.Zero
            ? decimal.Zero
            : devices.Sum(device => GetSocialDeviceMetricValue(device, metric) * GetSocialDeviceMetricValue(device, "sessions")) / totalWeight;
    }

    /// <summary>
    /// A device row without a requested metric contributes zero to both the value and the session
    /// weight.
    /// </summary>
    private static decimal GetSocialDeviceMetricValue(SocialTrafficByDeviceApiItem device, string metric)
    {
        return device.Values.TryGetValue(metric, out var value)
            ? value
            : decimal.Zero;
    }
}
