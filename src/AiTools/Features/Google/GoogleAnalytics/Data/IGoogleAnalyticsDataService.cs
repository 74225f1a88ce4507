/*
 * Declares the async read contract for one analytics property's reports: page views, realtime
 * figures, acquisition, social and AI-referred traffic, retention, landing pages, technology,
 * demographics, geography, per-page reports, events, campaigns and referrers. Every method takes a
 * single request object and a cancellation token that defaults to none, and returns a task. All
 * but the country listing wrap their payload in Result. The contract sets no call order, since no
 * method takes another's output. Several methods share request or result types, so editing one of
 * those types changes every method that uses it.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Dashboard services elsewhere in this namespace tree reuse many of these method names with their
/// own Input and Response types. This interface is the one whose methods take ApiRequest types and
/// return ApiResults.
/// </summary>
public interface IGoogleAnalyticsDataService
{
    /// <summary>
    /// The only member whose response comes back bare instead of in Result, so code that handles
    /// the other methods generically cannot treat this one the same way.
    /// </summary>
    Task<ListGoogleAnalyticsPropertyCountriesResponse> ListPropertyCountriesAsync(ListGoogleAnalyticsPropertyCountriesRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Page views for a request. The periodic variant below has its own request and result types
    /// rather than a flag on this one.
    /// </summary>
    Task<Result<GetPageViewsApiResults>> GetPageViewsAsync(GetPageViewsApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPeriodicPageViewsApiResults>> GetPeriodicPageViewsAsync(GetPeriodicPageViewsApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Realtime statistics and realtime traffic both take GetGoogleAnalyticsPropertyApiRequest and
    /// differ only in what they return, so a field added to that request reaches both.
    /// </summary>
    Task<Result<GetRealtimeStatisticsApiResults>> GetRealtimeStatisticsAsync(GetGoogleAnalyticsPropertyApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetRealtimeTrafficApiResults>> GetRealtimeTrafficAsync(GetGoogleAnalyticsPropertyApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the two realtime calls above, the breakdown has a dedicated request type.
    /// </summary>
    Task<Result<GetRealtimeBreakdownApiResults>> GetRealtimeBreakdownAsync(GetRealtimeBreakdownApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// First-user sources and traffic sources are separate reads with separate request types, so
    /// each can carry its own options.
    /// </summary>
    Task<Result<GetFirstUserSourcesApiResults>> GetFirstUserSourcesAsync(GetFirstUserSourcesApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficSourcesApiResults>> GetTrafficSourcesAsync(GetTrafficSourcesApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Social traffic comes as a plain read, an overview and an overview trend, each pairing its
    /// own request type with its own result type.
    /// </summary>
    Task<Result<GetSocialTrafficApiResults>> GetSocialTrafficAsync(GetSocialTrafficApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetSocialTrafficOverviewApiResults>> GetSocialTrafficOverviewAsync(GetSocialTrafficOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetSocialTrafficOverviewTrendApiResults>> GetSocialTrafficOverviewTrendAsync(GetSocialTrafficOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// AI traffic reads. Every one except GetAiTrafficOverviewTrendAsync has a namesake in
    /// IAiTrafficDashboardService, and the overview trend has none there.
    /// </summary>
    Task<Result<GetAiTrafficOverviewApiResults>> GetAiTrafficOverviewAsync(GetAiTrafficOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetAiTrafficOverviewTrendApiResults>> GetAiTrafficOverviewTrendAsync(GetAiTrafficOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetAiTrafficSourceTrendApiResults>> GetAiTrafficSourceTrendAsync(GetAiTrafficSourceTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetAiTrafficSourceShareApiResults>> GetAiTrafficSourceShareAsync(GetAiTrafficSourceShareApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetAiTrafficSourcePerformanceApiResults>> GetAiTrafficSourcePerformanceAsync(GetAiTrafficSourcePerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetAiTrafficTopPagesApiResults>> GetAiTrafficTopPagesAsync(GetAiTrafficTopPagesApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetAiTrafficTopCountriesApiResults>> GetAiTrafficTopCountriesAsync(GetAiTrafficTopCountriesApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Further social breakdowns by trend, network, campaign, landing page and device, each a
    /// separate call with its own types.
    /// </summary>
    Task<Result<GetSocialTrafficTrendApiResults>> GetSocialTrafficTrendAsync(GetSocialTrafficTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetSocialTrafficByNetworkApiResults>> GetSocialTrafficByNetworkAsync(GetSocialTrafficByNetworkApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTopSocialCampaignsApiResults>> GetTopSocialCampaignsAsync(GetTopSocialCampaignsApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTopSocialLandingPagesApiResults>> GetTopSocialLandingPagesAsync(GetTopSocialLandingPagesApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetSocialTrafficByDeviceApiResults>> GetSocialTrafficByDeviceAsync(GetSocialTrafficByDeviceApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Traffic acquisition reads for trend, conversion rate, overview and overview trend, with one
    /// request type each.
    /// </summary>
    Task<Result<GetTrafficAcquisitionTrendApiResults>> GetTrafficAcquisitionTrendAsync(GetTrafficAcquisitionTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionConversionRateApiResults>> GetTrafficAcquisitionConversionRateAsync(GetTrafficAcquisitionConversionRateApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionOverviewApiResults>> GetTrafficAcquisitionOverviewAsync(GetTrafficAcquisitionOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionOverviewTrendApiResults>> GetTrafficAcquisitionOverviewTrendAsync(GetTrafficAcquisitionOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficTimeDistributionApiResults>> GetTrafficTimeDistributionAsync(GetTrafficTimeDistributionApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Retention reads, each with a request type named after it except the user-mix trend below.
    /// </summary>
    Task<Result<GetRetentionOverviewApiResults>> GetRetentionOverviewAsync(GetRetentionOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetRetentionOverviewTrendApiResults>> GetRetentionOverviewTrendAsync(GetRetentionOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes GetRetentionUserMixApiRequest, a name without the Trend suffix that its result type
    /// carries, while GetRetentionUserMixOverviewAsync takes GetRetentionUserMixOverviewApiRequest.
    /// </summary>
    Task<Result<GetRetentionUserMixTrendApiResults>> GetRetentionUserMixTrendAsync(GetRetentionUserMixApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetRetentionUserMixOverviewApiResults>> GetRetentionUserMixOverviewAsync(GetRetentionUserMixOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetRetentionCohortApiResults>> GetRetentionCohortAsync(GetRetentionCohortApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Channel and source/medium reads come in overview-trend and performance pairs, and
    /// source/medium alone adds a distribution read.
    /// </summary>
    Task<Result<GetTrafficAcquisitionChannelOverviewTrendApiResults>> GetTrafficAcquisitionChannelOverviewTrendAsync(GetTrafficAcquisitionChannelOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionSourceMediumOverviewTrendApiResults>> GetTrafficAcquisitionSourceMediumOverviewTrendAsync(GetTrafficAcquisitionSourceMediumOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionChannelPerformanceApiResults>> GetTrafficAcquisitionChannelPerformanceAsync(GetTrafficAcquisitionChannelPerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionSourceMediumPerformanceApiResults>> GetTrafficAcquisitionSourceMediumPerformanceAsync(GetTrafficAcquisitionSourceMediumPerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTrafficAcquisitionSourceMediumDistributionApiResults>> GetTrafficAcquisitionSourceMediumDistributionAsync(GetTrafficAcquisitionSourceMediumDistributionApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Landing page reads. ILandingPageDashboardService has namesakes for overview, performance,
    /// trend and distribution but not for the overview trend.
    /// </summary>
    Task<Result<GetLandingPageOverviewApiResults>> GetLandingPageOverviewAsync(GetLandingPageOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetLandingPageOverviewTrendApiResults>> GetLandingPageOverviewTrendAsync(GetLandingPageOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetLandingPagePerformanceApiResults>> GetLandingPagePerformanceAsync(GetLandingPagePerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetLandingPageTrendApiResults>> GetLandingPageTrendAsync(GetLandingPageTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetLandingPageDistributionApiResults>> GetLandingPageDistributionAsync(GetLandingPageDistributionApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Technology performance shares its request and result types with GetTopScreenResolutionAsync,
    /// so those two reads cannot differ in shape unless the types are split.
    /// </summary>
    Task<Result<GetTechnologyPerformanceApiResults>> GetTechnologyPerformanceAsync(GetTechnologyPerformanceApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Demographic reads. IDemographicDashboardService has namesakes for overview, trend,
    /// distribution and performance, and none for the overview trend.
    /// </summary>
    Task<Result<GetDemographicOverviewApiResults>> GetDemographicOverviewAsync(GetDemographicOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetDemographicOverviewTrendApiResults>> GetDemographicOverviewTrendAsync(GetDemographicOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetDemographicTrendApiResults>> GetDemographicTrendAsync(GetDemographicTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetDemographicDistributionApiResults>> GetDemographicDistributionAsync(GetDemographicDistributionApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetDemographicPerformanceApiResults>> GetDemographicPerformanceAsync(GetDemographicPerformanceApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reuses GetTechnologyPerformanceApiRequest and GetTechnologyPerformanceApiResults, whereas
    /// its trend counterpart has dedicated GetTopScreenResolutionTrend types.
    /// </summary>
    Task<Result<GetTechnologyPerformanceApiResults>> GetTopScreenResolutionAsync(GetTechnologyPerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTopScreenResolutionTrendApiResults>> GetTopScreenResolutionTrendAsync(GetTopScreenResolutionTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTechnologyDeviceOverviewApiResults>> GetTechnologyDeviceOverviewAsync(GetTechnologyDeviceOverviewApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Geographic reads, from coverage down to one location's detail, acquisition mix and device
    /// performance. IGeographicDashboardService has a namesake for each of the six.
    /// </summary>
    Task<Result<GetGeographicCoverageApiResults>> GetGeographicCoverageAsync(GetGeographicCoverageApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetGeographicDistributionApiResults>> GetGeographicDistributionAsync(GetGeographicDistributionApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetGeographicLocationPerformanceApiResults>> GetGeographicLocationPerformanceAsync(GetGeographicLocationPerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetGeographicLocationDetailOverviewApiResults>> GetGeographicLocationDetailOverviewAsync(GetGeographicLocationDetailOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetGeographicLocationAcquisitionMixApiResults>> GetGeographicLocationAcquisitionMixAsync(GetGeographicLocationAcquisitionMixApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetGeographicLocationDevicePerformanceApiResults>> GetGeographicLocationDevicePerformanceAsync(GetGeographicLocationDevicePerformanceApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Per-page reads covering top events, device categories, audience, content and realtime, each
    /// with its own request type.
    /// </summary>
    Task<Result<GetPageTopEventsApiResults>> GetPageTopEventsAsync(GetPageTopEventsApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes its own request type but returns GetPageTopEventsApiResults, the result type of
    /// GetPageTopEventsAsync, so a result mapper written for one fits the other.
    /// </summary>
    Task<Result<GetPageTopEventsApiResults>> GetPageTopEventsComparisonAsync(GetPageTopEventsComparisonApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageDeviceCategoriesApiResults>> GetPageDeviceCategoriesAsync(GetPageDeviceCategoriesApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageAudienceOverviewApiResults>> GetPageAudienceOverviewAsync(GetPageAudienceOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageAudienceBreakdownApiResults>> GetPageAudienceBreakdownAsync(GetPageAudienceBreakdownApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageContentOverviewApiResults>> GetPageContentOverviewAsync(GetPageContentOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageContentTrendApiResults>> GetPageContentTrendAsync(GetPageContentTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageContentEventBreakdownApiResults>> GetPageContentEventBreakdownAsync(GetPageContentEventBreakdownApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Page realtime reads for overview, trend and breakdown, each with a page-specific request
    /// type.
    /// </summary>
    Task<Result<GetPageRealtimeOverviewApiResults>> GetPageRealtimeOverviewAsync(GetPageRealtimeOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageRealtimeTrendApiResults>> GetPageRealtimeTrendAsync(GetPageRealtimeTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetPageRealtimeBreakdownApiResults>> GetPageRealtimeBreakdownAsync(GetPageRealtimeBreakdownApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Event reads. IEventDashboardService has namesakes for overview, key event contribution,
    /// performance and breakdown, and none for the overview trend.
    /// </summary>
    Task<Result<GetEventOverviewApiResults>> GetEventOverviewAsync(GetEventOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetEventOverviewTrendApiResults>> GetEventOverviewTrendAsync(GetEventOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetKeyEventContributionApiResults>> GetKeyEventContributionAsync(GetKeyEventContributionApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetEventPerformanceApiResults>> GetEventPerformanceAsync(GetEventPerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetEventBreakdownApiResults>> GetEventBreakdownAsync(GetEventBreakdownApiRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Browser overview and its trend have their own request types, separate from
    /// GetTechnologyPerformanceApiRequest.
    /// </summary>
    Task<Result<GetTechnologyBrowserOverviewApiResults>> GetTechnologyBrowserOverviewAsync(GetTechnologyBrowserOverviewApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTechnologyBrowserOverviewTrendApiResults>> GetTechnologyBrowserOverviewTrendAsync(GetTechnologyBrowserOverviewTrendApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// GetCampaignOverviewAsync and its trend take and return GetCampaignKpis types. The method
    /// names say Overview while the types say Kpis, so a search by type name finds them under Kpis.
    /// </summary>
    Task<Result<GetCampaignKpisApiResults>> GetCampaignOverviewAsync(GetCampaignKpisApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetCampaignKpisTrendApiResults>> GetCampaignOverviewTrendAsync(GetCampaignKpisTrendApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetCampaignSessionsTrendApiResults>> GetCampaignSessionsTrendAsync(GetCampaignSessionsTrendApiRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Campaign performance and UTM campaign performance share GetCampaignPerformanceApiRequest and
    /// GetCampaignPerformanceApiResults, so only the method called tells the two apart.
    /// </summary>
    Task<Result<GetCampaignPerformanceApiResults>> GetCampaignPerformanceAsync(GetCampaignPerformanceApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetCampaignPerformanceApiResults>> GetUtmCampaignPerformanceAsync(GetCampaignPerformanceApiRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Top referrers and top search engines carry the TrafficAcquisition prefix in their method
    /// names but not in their request or result types.
    /// </summary>
    Task<Result<GetTopReferrersApiResults>> GetTrafficAcquisitionTopReferrersAsync(GetTopReferrersApiRequest request, CancellationToken cancellationToken = default);
    Task<Result<GetTopSearchEnginesApiResults>> GetTrafficAcquisitionTopSearchEnginesAsync(GetTopSearchEnginesApiRequest request, CancellationToken cancellationToken = default);
}
