/*
 * Turns each dashboard report request into a text key made of the request's filter values. Each
 * value is escaped with Uri.EscapeDataString, so no value can add its own ':' separator. Every
 * report-specific method builds its segments and passes them to CreateDashboardCacheKey, which
 * adds the site prefix and a generation number in front. The generation comes from a per-site
 * counter stored as an entry in the injected memory cache. It is read once per request object and
 * then held in a weak table keyed by that object. ClearDashboardCache increments the counter, and
 * requests that already hold a snapshot keep building keys with the old number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Apart from the injected cache it keeps no per-instance state. The generation lock and the
/// per-request snapshots are static, so separate instances that share one cache object see the same
/// counters and the same snapshots.
/// </summary>
public class GoogleAnalyticsDataCacheKeyHelper
{
    /// <summary>
    /// Makes the get-or-create in GetDashboardCacheGeneration a single step. Without it, two
    /// threads asking for a new site could each store their own counter, and an Advance on the
    /// replaced counter would be lost. It is static, so it covers every instance of this class.
    /// </summary>
    private static readonly object DashboardCacheGenerationLock = new();
    /// <summary>
    /// Maps a request object to the generation it first saw. Keys are compared by reference, not by
    /// value, so two request objects with identical filters still get separate snapshots. The table
    /// holds its keys weakly, so an entry goes away once its request is no longer referenced and
    /// never needs explicit removal.
    /// </summary>
    private static readonly ConditionalWeakTable<GetGoogleAnalyticsPropertyApiRequest, DashboardCacheGenerationSnapshot> DashboardCacheGenerationSnapshots = new();
    /// <summary>
    /// First segment of every report key. The counters use a 'DashboardGeneration' head instead, so
    /// a counter entry never shares a key with a report entry.
    /// </summary>
    private const string DashboardCacheKeyPrefix = "GoogleAnalytics:Dashboard";
    /// <summary>
    /// Used only to store and look up the per-site generation counters; this class never reads or
    /// writes report entries.
    /// </summary>
    private readonly IAiAssistantMemoryCache _memoryCache;

    public GoogleAnalyticsDataCacheKeyHelper(IAiAssistantMemoryCache memoryCache)
    {
        _memoryCache = memoryCache;
    }

    /// <summary>
    /// The period type enters as its numeric enum value in invariant format. Renaming an enum
    /// member therefore leaves keys unchanged, while renumbering members changes them. The period
    /// is the last segment, after the limit.
    /// </summary>
    internal string CreateDemographicTrendCacheKey(GetDemographicTrendApiRequest request) =>
        CreateDemographicReportKey(
            request,
            "trend",
            request.DateRange,
            request.Dimension,
            request.Metric,
            request.Limit,
            ((int)request.PeriodType).ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// No period type is passed, so the last segment is the encoded null, an empty string, and the
    /// key ends in a colon: with limit 10 the tail reads ':10:'. The report name 'distribution'
    /// keeps these keys apart from trend keys with the same filters.
    /// </summary>
    internal string CreateDemographicDistributionCacheKey(GetDemographicDistributionApiRequest request) =>
        CreateDemographicReportKey(
            request,
            "distribution",
            request.DateRange,
            request.Dimension,
            request.Metric,
            request.Limit);

    /// <summary>
    /// The metric segment is always 'sessions', so it never varies between performance requests.
    /// </summary>
    internal string CreateDemographicPerformanceCacheKey(GetDemographicPerformanceApiRequest request) =>
        CreateDemographicReportKey(
            request,
            "performance",
            request.DateRange,
            request.Dimension,
            "sessions",
            request.Limit);

    /// <summary>
    /// Every part, including the numeric limit and the optional period type, goes through
    /// EncodeCacheValue before the parts are joined with ':'. A dimension such as 'a:b' therefore
    /// becomes 'a%3Ab' and cannot shift later segments. The result always has ten segments after
    /// 'Demographic:'. A null period type becomes an empty last segment instead of being dropped,
    /// which keeps every position fixed.
    /// </summary>
    private string CreateDemographicReportKey(
        GetGoogleAnalyticsPropertyApiRequest request,
        string report,
        DateRange dateRange,
        string dimension,
        string metric,
        int limit,
        string? periodType = null) =>
        CreateDashboardCacheKey(
            request,
            "Demographic:" + string.Join(
                ":",
                new[]
                {
                    report,
                    request.PropertyId,
                    request.DataStreamId,
                    request.CountryId,
                    dateRange.StartDate,
                    dateRange.EndDate,
                    dimension,
                    metric,
                    limit.ToString(CultureInfo.InvariantCulture),
                    periodType
                }.Select(EncodeCacheValue)));

    /// <summary>
    /// Property, stream and country are encoded here, but report is appended exactly as given. A
    /// caller may put several ':'-separated segments in it and must encode any free-form values
    /// itself, as CreateRealtimeBreakdownCacheKey does. These keys start with 'Realtime:' instead
    /// of 'GoogleAnalytics:DataApi:'.
    /// </summary>
    internal string CreateRealtimeCacheKey(GetGoogleAnalyticsPropertyApiRequest request, string report) =>
        CreateDashboardCacheKey(
            request,
            $"Realtime:{EncodeCacheValue(request.PropertyId)}:{EncodeCacheValue(request.DataStreamId)}:{EncodeCacheValue(request.CountryId)}:{report}");

    /// <summary>
    /// Metrics are sorted ordinally and then encoded, so their request order does not matter:
    /// ['b','a'] and ['a','b'] both give '2:a,b'. They are not deduplicated, so ['a','a'] gives
    /// '2:a,a', which differs from the key for ['a'].
    /// </summary>
    internal string CreateRealtimeBreakdownCacheKey(GetRealtimeBreakdownApiRequest request) =>
        CreateRealtimeCacheKey(
            request,
            $"breakdown:{EncodeCacheValue(request.Dimension)}:{CreateListCacheKeySuffix(request.Metrics.OrderBy(metric => metric, StringComparer.Ordinal).Select(EncodeCacheValue))}:{EncodeCacheValue(request.SortBy)}:{request.Limit}:{EncodeCacheValue(request.Country)}");

    /// <summary>
    /// Percent-encodes every character outside the unreserved set, including ':', ',', '#' and
    /// spaces, which keeps the separators used by the key builders unambiguous: 'a b:c' becomes
    /// 'a%20b%3Ac'. Null and the empty string both become empty, so a missing value and an empty
    /// one produce the same segment.
    /// </summary>
    private static string EncodeCacheValue(string? value) =>
        Uri.EscapeDataString(value ?? string.Empty);

    /// <summary>
    /// Expects items that are already encoded, so commas inside values arrive as '%2C' and the ','
    /// separator stays unambiguous.
    /// </summary>
    private static string CreateListCacheKeySuffix(IEnumerable<string> encodedItems)
    {
        // The sequence is materialised once so it can be both counted and joined; a lazy LINQ
        // query passed in is enumerated a single time.
        var values = encodedItems.ToList();
        // The leading count separates an empty list, '0:', from a list holding one empty item,
        // '1:'. Two items 'a' and 'b' give '2:a,b'.
        return $"{values.Count.ToString(CultureInfo.InvariantCulture)}:{string.Join(",", values)}";
    }

    /// <summary>
    /// The range name is included with the dates, so two ranges with the same start and end but
    /// different names give different segments. The result has two ':' separators inside it, which
    /// is why a list of these is joined with commas.
    /// </summary>
    private static string CreateDateRangeCacheKeySuffix(DateRange range) =>
        $"{EncodeCacheValue(range.Name)}:{EncodeCacheValue(range.StartDate)}:{EncodeCacheValue(range.EndDate)}";

    /// <summary>
    /// All Data API keys use string.Format with the invariant culture and a fixed
    /// 'GoogleAnalytics:DataApi:&lt;report&gt;' head. With generation 0 the full key reads
    /// 'GoogleAnalytics:Dashboard:&lt;site id as 32 hex
    /// digits&gt;:0:GoogleAnalytics:DataApi:FirstUserSources:&lt;property&gt;:&lt;stream&gt;:&lt;country&gt;:&lt;start&gt;:&lt;end&gt;'.
    /// </summary>
    internal string CreateFirstUserSourcesCacheKey(GetFirstUserSourcesApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:FirstUserSources:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate)));

    /// <summary>
    /// The date ranges go through CreateDateRangesCacheKeySuffix, so the same ranges listed in a
    /// different order reuse one key.
    /// </summary>
    internal string CreateSocialTrafficCacheKey(GetSocialTrafficApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:SocialTraffic:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// Has the same segments as the social traffic key; only the report name keeps the two caches
    /// apart.
    /// </summary>
    internal string CreateSocialTrafficOverviewCacheKey(GetSocialTrafficOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:SocialTrafficOverview:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// Start and end fill two separate placeholders, and the period type adds its numeric value, so
    /// two period types over the same dates get different keys.
    /// </summary>
    internal string CreateSocialTrafficOverviewTrendCacheKey(GetSocialTrafficOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:SocialTrafficOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    /// <summary>
    /// Uses sorted date ranges like the social overview; the report name alone separates it from
    /// the other overview keys.
    /// </summary>
    internal string CreateAiTrafficOverviewCacheKey(GetAiTrafficOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:AiTrafficOverview:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreateAiTrafficOverviewTrendCacheKey(GetAiTrafficOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:AiTrafficOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    /// <summary>
    /// The source list comes in as a separate argument, not from the request, so one request can
    /// yield several keys. Null sources produce the segment 'all', which differs from an empty
    /// list's '0:'.
    /// </summary>
    internal string CreateAiTrafficSourceTrendCacheKey(GetAiTrafficSourceTrendApiRequest request, IEnumerable<string> sources) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:AiTrafficSourceTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Metric),
                (int)request.PeriodType,
                CreateSourcesCacheKeySuffix(sources)));

    /// <summary>
    /// Has no source segment and takes the limit instead, so one entry serves a given limit
    /// whatever source set the trend key later carries.
    /// </summary>
    internal string CreateAiTrafficSourceTrendSourcesCacheKey(GetAiTrafficSourceTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:AiTrafficSourceTrendSources:{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Metric),
                request.Limit));

    /// <summary>
    /// Only the single date range enters the key; it has no metric, limit or source segment.
    /// </summary>
    internal string CreateAiTrafficSourceShareCacheKey(GetAiTrafficSourceShareApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:AiTrafficSourceShare:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate)));

    /// <summary>
    /// Sorting uses the raw name, start and end joined by ':' under ordinal comparison, and
    /// encoding happens after sorting. For example, ranges ('b','x','y') and ('a','x','y') sort to
    /// a then b and give '2:a:x:y,b:x:y' whichever order they arrived in. Duplicates are kept, so a
    /// repeated range raises the count.
    /// </summary>
    internal string CreateDateRangesCacheKeySuffix(IEnumerable<DateRange> dateRanges) =>
        CreateListCacheKeySuffix(dateRanges
            .OrderBy(range => string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", range.Name, range.StartDate, range.EndDate), StringComparer.Ordinal)
            .Select(CreateDateRangeCacheKeySuffix));

    /// <summary>
    /// Sources default to null, which yields 'all'. Metrics are deduplicated and sorted, so their
    /// order and any repeats in the request do not affect the key.
    /// </summary>
    internal string CreateSocialTrafficTrendCacheKey(
        GetSocialTrafficTrendApiRequest request,
        IEnumerable<string>? sources = null) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:SocialTrafficTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                CreateSocialTrafficMetricsCacheKeySuffix(request.Metrics),
                (int)request.PeriodType,
                CreateSourcesCacheKeySuffix(sources)));

    private static string CreateSourcesCacheKeySuffix(IEnumerable<string>? sources)
    {
        // A null list means there is no source filter. It becomes 'all', which contains no ':'
        // while every list suffix does, so it never equals the suffix of a real list.
        if (sources is null)
        {
            return "all";
        }

        // Duplicates are removed before counting, so ['x','a','x'] yields '2:a,x'. Comparison is
        // ordinal, so 'X' and 'x' stay distinct sources.
        var normalizedSources = sources.Distinct(StringComparer.Ordinal).ToList();
        // Sorting runs on the raw values before encoding, so the order follows the unencoded text.
        return CreateListCacheKeySuffix(normalizedSources
            .OrderBy(source => source, StringComparer.Ordinal)
            .Select(EncodeCacheValue));
    }

    internal string CreateSocialTrafficByNetworkCacheKey(GetSocialTrafficByNetworkApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:SocialTrafficByNetwork:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate)));

    internal string CreateTopSocialCampaignsCacheKey(GetTopSocialCampaignsApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TopSocialCampaigns:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate)));

    /// <summary>
    /// Deduplicates and sorts ordinally before encoding, so ['users','sessions','users'] becomes
    /// '2:sessions,users'.
    /// </summary>
    internal string CreateSocialTrafficMetricsCacheKeySuffix(IEnumerable<string> metrics) =>
        CreateListCacheKeySuffix(metrics
            .Distinct(StringComparer.Ordinal)
            .OrderBy(metric => metric, StringComparer.Ordinal)
            .Select(EncodeCacheValue));

    /// <summary>
    /// The limit is formatted by string.Format with the invariant culture, so the current culture
    /// never changes this segment.
    /// </summary>
    internal string CreateTopSocialLandingPagesCacheKey(GetTopSocialLandingPagesApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TopSocialLandingPages:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    internal string CreateSocialTrafficByDeviceCacheKey(GetSocialTrafficByDeviceApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:SocialTrafficByDevice:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate)));

    /// <summary>
    /// Here the period type comes before the date ranges. Positions only need to stay consistent
    /// within one report name, because the name segment already separates reports.
    /// </summary>
    internal string CreateTrafficAcquisitionTrendCacheKey(GetTrafficAcquisitionTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                (int)request.PeriodType,
                CreateDateRangesCacheKeySuffix(request.DateRanges),
                CreateChannelGroupsCacheKeySuffix(request.ChannelGroups)));

    internal string CreateChannelGroupsCacheKeySuffix(IEnumerable<string>? channelGroups)
    {
        // Null is treated as an empty list, so null and [] both give '0:'. Ordering ignores case,
        // but the encoded values keep their case and duplicates stay. Because OrderBy is stable,
        // ['b','A','a'] gives '3:A,a,b' while ['b','a','A'] gives '3:a,A,b'.
        var normalizedGroups = (channelGroups ?? Array.Empty<string>())
            .OrderBy(
                channelGroup => channelGroup,
                StringComparer.OrdinalIgnoreCase)
            .Select(EncodeCacheValue);

        return CreateListCacheKeySuffix(normalizedGroups);
    }

    /// <summary>
    /// Follows the acquisition trend layout, with the period type before the sorted date ranges,
    /// but has no channel-group segment.
    /// </summary>
    internal string CreateTrafficAcquisitionConversionRateCacheKey(GetTrafficAcquisitionConversionRateApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionConversionRate:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                (int)request.PeriodType,
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// ChannelGroup here is a single value, encoded as one segment, not a counted list.
    /// </summary>
    internal string CreateTrafficAcquisitionOverviewCacheKey(GetTrafficAcquisitionOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionOverview:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges),
                EncodeCacheValue(request.ChannelGroup)));

    /// <summary>
    /// Start and end are joined into one placeholder with ':', which gives the same text two
    /// placeholders would. The metric and limit follow.
    /// </summary>
    internal string CreateTrafficAcquisitionChannelOverviewTrendCacheKey(GetTrafficAcquisitionChannelOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionChannelOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                (int)request.PeriodType,
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Metric),
                request.Limit));

    internal string CreateTrafficAcquisitionOverviewTrendCacheKey(GetTrafficAcquisitionOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                (int)request.PeriodType,
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.ChannelGroup)));

    internal string CreateTrafficTimeDistributionCacheKey(GetTrafficTimeDistributionApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficTimeDistribution:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Metric)));

    /// <summary>
    /// The ten placeholders produce eleven ':'-separated segments after the report name, because
    /// the date placeholder carries both start and end.
    /// </summary>
    internal string CreateTrafficAcquisitionSourceMediumOverviewTrendCacheKey(
        GetTrafficAcquisitionSourceMediumOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                (int)request.PeriodType,
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.ChannelGroup),
                EncodeCacheValue(request.Source),
                EncodeCacheValue(request.Medium),
                EncodeCacheValue(request.Metric),
                request.Limit));

    /// <summary>
    /// Paging and sorting are all part of the key, so each page, sort order and search text is
    /// cached separately. SortDesc is a bool and is written as 'True' or 'False'.
    /// </summary>
    internal string CreateTrafficAcquisitionChannelPerformanceCacheKey(GetTrafficAcquisitionChannelPerformanceApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionChannelPerformance:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Offset,
                request.Limit,
                EncodeCacheValue(request.SortBy),
                request.SortDesc,
                EncodeCacheValue(request.SearchText)));

    /// <summary>
    /// Extends the channel performance key with source, medium and channel group. An empty source
    /// and a missing source give the same segment, because EncodeCacheValue maps null to empty.
    /// </summary>
    internal string CreateTrafficAcquisitionSourceMediumPerformanceCacheKey(GetTrafficAcquisitionSourceMediumPerformanceApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumPerformance:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}:{11}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Offset,
                request.Limit,
                EncodeCacheValue(request.SortBy),
                request.SortDesc,
                EncodeCacheValue(request.SearchText),
                EncodeCacheValue(request.Source),
                EncodeCacheValue(request.Medium),
                EncodeCacheValue(request.ChannelGroup)));

    internal string CreateTrafficAcquisitionSourceMediumDistributionCacheKey(
        GetTrafficAcquisitionSourceMediumDistributionApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumDistribution:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Limit,
                EncodeCacheValue(request.ChannelGroup)));

    internal string CreateRetentionOverviewCacheKey(GetRetentionOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:RetentionOverview:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreateRetentionOverviewTrendCacheKey(GetRetentionOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:RetentionOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    internal string CreateRetentionUserMixOverviewCacheKey(GetRetentionUserMixOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:RetentionUserMixOverview:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// Host name and page path come before the date ranges, so the same path on two hosts is cached
    /// separately.
    /// </summary>
    internal string CreatePageAudienceOverviewCacheKey(GetPageAudienceOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageAudienceOverview:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.HostName),
                EncodeCacheValue(request.PagePath),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreatePageAudienceBreakdownCacheKey(GetPageAudienceBreakdownApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageAudienceBreakdown:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.HostName),
                EncodeCacheValue(request.PagePath),
                EncodeCacheValue(request.Dimension),
                request.Limit,
                EncodeCacheValue(request.SortBy),
                request.SortDesc,
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreatePageContentOverviewCacheKey(GetPageContentOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageContentOverview:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.HostName),
                EncodeCacheValue(request.PagePath),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// Has the same segments as the page content overview; the report name alone keeps the trend
    /// entries separate.
    /// </summary>
    internal string CreatePageContentTrendCacheKey(GetPageContentTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageContentTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.HostName),
                EncodeCacheValue(request.PagePath),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// Dimensions are counted and encoded but neither sorted nor deduplicated, so the same
    /// dimensions in a different order produce a different key. OutboundOnly is written as 'True'
    /// or 'False'.
    /// </summary>
    internal string CreatePageContentEventBreakdownCacheKey(GetPageContentEventBreakdownApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageContentEventBreakdown:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.HostName),
                EncodeCacheValue(request.PagePath),
                EncodeCacheValue(request.EventName),
                request.OutboundOnly,
                CreateListCacheKeySuffix(request.Dimensions.Select(EncodeCacheValue)),
                CreateDateRangesCacheKeySuffix(request.DateRanges),
                request.Limit));

    /// <summary>
    /// Uses its own 'GoogleAnalytics:PageRealtime' head. Unlike CreateRealtimeCacheKey it encodes
    /// action and suffix, so any ':' in them becomes '%3A' and stays inside one segment. The page
    /// is identified by PageTitle, not by path.
    /// </summary>
    internal string CreatePageRealtimeCacheKey(GetPageRealtimeOverviewApiRequest request, string action, string suffix) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:PageRealtime:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.PageTitle),
                EncodeCacheValue(action),
                EncodeCacheValue(suffix)));

    internal string CreateRetentionUserMixTrendCacheKey(GetRetentionUserMixApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:RetentionUserMixTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    /// <summary>
    /// The current range is written as two yyyyMMdd dates joined by '-' and does not go through
    /// EncodeCacheValue. The period type and EndOffset follow it.
    /// </summary>
    internal string CreateRetentionCohortCacheKey(GetRetentionCohortApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:RetentionCohort:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                $"{request.CurrentDateRange.FromDate:yyyyMMdd}-{request.CurrentDateRange.ToDate:yyyyMMdd}",
                (int)request.PeriodType,
                request.EndOffset));

    internal string CreateLandingPageOverviewCacheKey(GetLandingPageOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:LandingPageOverview:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreateLandingPageOverviewTrendCacheKey(GetLandingPageOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:LandingPageOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    internal string CreateLandingPageTrendCacheKey(GetLandingPageTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:LandingPageTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                (int)request.PeriodType,
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Metric),
                request.Limit));

    internal string CreateLandingPageDistributionCacheKey(GetLandingPageDistributionApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:LandingPageDistribution:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    internal string CreateGeographicCoverageCacheKey(GetGeographicCoverageApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:GeographicCoverage:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate)));

    /// <summary>
    /// Parent scope value and path share one placeholder joined by '#'. EncodeCacheValue escapes
    /// '#' to '%23', so a '#' inside either value cannot move the boundary: ('a#b','c') gives
    /// 'a%23b#c' and ('a','b#c') gives 'a#b%23c'.
    /// </summary>
    internal string CreateGeographicDistributionCacheKey(GetGeographicDistributionApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:GeographicDistribution:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Level),
                EncodeCacheValue(request.Metric),
                EncodeCacheValue(request.ParentScopeLevel),
                EncodeCacheValue(request.ParentScopeValue) + "#" + EncodeCacheValue(request.ParentScopePath)));

    /// <summary>
    /// Uses the same scope encoding as the distribution key, plus paging and sort settings, so each
    /// page and sort order gets its own entry.
    /// </summary>
    internal string CreateGeographicLocationPerformanceCacheKey(GetGeographicLocationPerformanceApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:GeographicLocationPerformance:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}:{11}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Level),
                EncodeCacheValue(request.ParentScopeLevel),
                EncodeCacheValue(request.ParentScopeValue) + "#" + EncodeCacheValue(request.ParentScopePath),
                request.Offset,
                request.Limit,
                EncodeCacheValue(request.SortBy),
                request.SortDesc));

    /// <summary>
    /// Carries both the comparison date ranges, sorted through CreateDateRangesCacheKeySuffix, and
    /// a separate trend range, so changing either one changes the key.
    /// </summary>
    internal string CreateGeographicLocationDetailOverviewCacheKey(GetGeographicLocationDetailOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:GeographicLocationDetailOverview:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges),
                EncodeCacheValue(request.TrendDateRange.StartDate),
                EncodeCacheValue(request.TrendDateRange.EndDate),
                EncodeCacheValue(request.LocationScopeLevel),
                EncodeCacheValue(request.LocationScopeValue) + "#" + EncodeCacheValue(request.LocationScopePath),
                (int)request.PeriodType));

    /// <summary>
    /// Level, value and path are packed into one placeholder as 'level:value#path', and the ':'
    /// adds a segment. The encoded fields cannot contain a raw ':' or '#', so the layout stays
    /// unambiguous.
    /// </summary>
    internal string CreateGeographicLocationAcquisitionMixCacheKey(GetGeographicLocationAcquisitionMixApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:GeographicLocationAcquisitionMix:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                $"{EncodeCacheValue(request.LocationScopeLevel)}:{EncodeCacheValue(request.LocationScopeValue)}#{EncodeCacheValue(request.LocationScopePath)}"));

    /// <summary>
    /// Packs the scope the same way as the acquisition mix key, under its own report name.
    /// </summary>
    internal string CreateGeographicLocationDevicePerformanceCacheKey(GetGeographicLocationDevicePerformanceApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:GeographicLocationDevicePerformance:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                $"{EncodeCacheValue(request.LocationScopeLevel)}:{EncodeCacheValue(request.LocationScopeValue)}#{EncodeCacheValue(request.LocationScopePath)}"));

    /// <summary>
    /// Like the geographic detail key, it combines sorted comparison ranges with a separate trend
    /// range, here written as 'start:end' in one placeholder.
    /// </summary>
    internal string CreateTechnologyDeviceOverviewCacheKey(GetTechnologyDeviceOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TechnologyDeviceOverview:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges),
                EncodeCacheValue(request.TrendDateRange.StartDate) + ":" + EncodeCacheValue(request.TrendDateRange.EndDate),
                (int)request.PeriodType));

    internal string CreateTechnologyBrowserOverviewCacheKey(GetTechnologyBrowserOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TechnologyBrowserOverview:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreateTechnologyBrowserOverviewTrendCacheKey(GetTechnologyBrowserOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TechnologyBrowserOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    /// <summary>
    /// Takes a GetTechnologyPerformanceApiRequest, but only property, stream, country and the date
    /// range enter the key.
    /// </summary>
    internal string CreateTopScreenResolutionCacheKey(GetTechnologyPerformanceApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TopScreenResolution:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate)));

    internal string CreateTopScreenResolutionTrendCacheKey(GetTopScreenResolutionTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TopScreenResolutionTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                EncodeCacheValue(request.Resolution),
                (int)request.PeriodType));

    internal string CreateCampaignKpisCacheKey(GetCampaignKpisApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:CampaignKpis:{0}:{1}:{2}:{3}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    internal string CreateCampaignKpisTrendCacheKey(GetCampaignKpisTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:CampaignKpisTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    /// <summary>
    /// Period type and limit are joined into one placeholder by interpolation, giving the same
    /// ':'-separated text that two placeholders would.
    /// </summary>
    internal string CreateCampaignSessionsTrendCacheKey(GetCampaignSessionsTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:CampaignSessionsTrend:{0}:{1}:{2}:{3}:{4}:{5}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                $"{(int)request.PeriodType}:{request.Limit}"));

    internal string CreateTopReferrersCacheKey(GetTopReferrersApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TopReferrers:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    internal string CreateTopSearchEnginesCacheKey(GetTopSearchEnginesApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TopSearchEngines:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    /// <summary>
    /// Keyed by page path only, without a host name, unlike the page comparison key.
    /// </summary>
    internal string CreatePageTopEventsCacheKey(GetPageTopEventsApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageTopEvents:{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.PagePath),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    /// <summary>
    /// Date ranges are encoded and counted but not sorted, unlike keys built with
    /// CreateDateRangesCacheKeySuffix, so their order is part of the key. OnlyKeyEvent is written
    /// as 'True' or 'False'.
    /// </summary>
    internal string CreatePageTopEventsComparisonCacheKey(GetPageTopEventsComparisonApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageTopEventsComparison:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.HostName),
                EncodeCacheValue(request.PagePath),
                CreateListCacheKeySuffix(request.DateRanges.Select(CreateDateRangeCacheKeySuffix)),
                request.Limit,
                request.OnlyKeyEvent));

    internal string CreatePageDeviceCategoriesCacheKey(GetPageDeviceCategoriesApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:PageDeviceCategories:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.PagePath),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate)));

    internal string CreateEventOverviewCacheKey(GetEventOverviewApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:EventOverview:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.EventName),
                CreateDateRangesCacheKeySuffix(request.DateRanges)));

    /// <summary>
    /// The event name comes before the date range, and the period type enters as its numeric value.
    /// </summary>
    internal string CreateEventOverviewTrendCacheKey(GetEventOverviewTrendApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:EventOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.EventName),
                EncodeCacheValue(request.DateRange.StartDate),
                EncodeCacheValue(request.DateRange.EndDate),
                (int)request.PeriodType));

    /// <summary>
    /// Event name, dimension, paging, sort and search text all enter the key, so each combination
    /// is cached separately.
    /// </summary>
    internal string CreateEventBreakdownCacheKey(GetEventBreakdownApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:EventBreakdown:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.EventName),
                EncodeCacheValue(request.Dimension),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Offset,
                request.Limit,
                EncodeCacheValue(request.SortBy),
                request.SortDesc,
                EncodeCacheValue(request.SearchText)));

    internal string CreateKeyEventContributionCacheKey(GetKeyEventContributionApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:KeyEventContribution:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    internal string CreateTrafficSourcesCacheKey(GetTrafficSourcesApiRequest request) =>
        CreateDashboardCacheKey(
            request,
            string.Format(
                CultureInfo.InvariantCulture,
                "GoogleAnalytics:DataApi:TrafficSources:{0}:{1}:{2}:{3}:{4}",
                EncodeCacheValue(request.PropertyId),
                EncodeCacheValue(request.DataStreamId),
                EncodeCacheValue(request.CountryId),
                EncodeCacheValue(request.DateRange.StartDate) + ":" + EncodeCacheValue(request.DateRange.EndDate),
                request.Limit));

    /// <summary>
    /// Increments the site's counter, first creating it at 0 if it is missing, so it then reads 1.
    /// Existing report entries are not removed. Keys built afterwards from a fresh snapshot carry
    /// the new number and no longer match those entries, while requests that already hold a
    /// snapshot keep the old number.
    /// </summary>
    internal void ClearDashboardCache(Guid siteMappingId)
    {
        GetDashboardCacheGeneration(siteMappingId).Advance();
    }

    /// <summary>
    /// Fixes the request's generation now instead of at its first key build. Call it before any
    /// work that a concurrent clear could overlap, so every key for this request uses the number
    /// read here. A second call keeps the existing snapshot unchanged.
    /// </summary>
    internal void CaptureDashboardCacheGeneration(GetGoogleAnalyticsPropertyApiRequest request)
    {
        GetDashboardCacheGenerationSnapshot(request);
    }

    /// <summary>
    /// Makes destination build keys with the same generation as source, and takes a snapshot for
    /// source first if it has none. If destination already holds a snapshot, GetValue returns that
    /// one unchanged, so this never overrides an earlier capture.
    /// </summary>
    internal void CopyDashboardCacheGeneration(GetGoogleAnalyticsPropertyApiRequest source, GetGoogleAnalyticsPropertyApiRequest destination)
    {
        var snapshot = GetDashboardCacheGenerationSnapshot(source);
        // The callback hands back source's snapshot object, so both requests share one instance;
        // the returned value is not needed.
        DashboardCacheGenerationSnapshots.GetValue(destination, _ => snapshot);
    }

    /// <summary>
    /// Reads the request's snapshot, creating it on first use, then lays out prefix, generation and
    /// report key. For example, generation 2 gives 'GoogleAnalytics:Dashboard:&lt;32 hex
    /// digits&gt;:2:&lt;report key&gt;'.
    /// </summary>
    private string CreateDashboardCacheKey(GetGoogleAnalyticsPropertyApiRequest request, string reportCacheKey)
    {
        var snapshot = GetDashboardCacheGenerationSnapshot(request);
        return $"{CreateDashboardCacheKeyPrefix(request.SiteMappingId)}{snapshot.Value}:{reportCacheKey}";
    }

    /// <summary>
    /// Returns the live counter, not a request snapshot, so two calls on either side of a
    /// ClearDashboardCache return different values. If the site has no counter yet, one is created
    /// at 0.
    /// </summary>
    internal long GetCurrentDashboardCacheGeneration(Guid siteMappingId) =>
        GetDashboardCacheGeneration(siteMappingId).Current;

    /// <summary>
    /// Serves callers that have no request object. With generation null it reads the live counter
    /// on every call. Passing a value read earlier from GetCurrentDashboardCacheGeneration keeps
    /// several keys on the same generation. The layout matches the request-based overload, so the
    /// same site, generation and report key give the same text from either.
    /// </summary>
    internal string CreateDashboardCacheKey(Guid siteMappingId, string reportCacheKey, long? generation = null)
    {
        var resolvedGeneration = generation ?? GetCurrentDashboardCacheGeneration(siteMappingId);
        return $"{CreateDashboardCacheKeyPrefix(siteMappingId)}{resolvedGeneration}:{reportCacheKey}";
    }

    /// <summary>
    /// GetValue stores at most one snapshot per request and returns that same stored object to
    /// every caller, even if the factory runs more than once under contention. The factory reads
    /// the counter for the request's SiteMappingId at that moment.
    /// </summary>
    private DashboardCacheGenerationSnapshot GetDashboardCacheGenerationSnapshot(GetGoogleAnalyticsPropertyApiRequest request)
    {
        return DashboardCacheGenerationSnapshots.GetValue(
            request,
            key => new DashboardCacheGenerationSnapshot(GetDashboardCacheGeneration(key.SiteMappingId).Current));
    }

    private DashboardCacheGeneration GetDashboardCacheGeneration(Guid siteMappingId)
    {
        // The counter's cache key depends only on the site id, so it is computed outside the lock.
        var cacheKey = CreateDashboardCacheGenerationKey(siteMappingId);

        // The lookup and the insert both run under the static lock. Every caller of this method
        // therefore gets the same counter object for a site, and each Advance lands on the counter
        // that later reads see.
        lock (DashboardCacheGenerationLock)
        {
            // If a counter is found it is returned as is; otherwise a new one is created and
            // stored before the lock is released.
            var generation = _memoryCache.Get<DashboardCacheGeneration>(cacheKey);
            if (generation is not null)
                return generation;

            // A new counter starts at 0, so the first keys for a site carry generation 0.
            generation = new DashboardCacheGeneration();
            // NeverRemove keeps the counter out of priority-based eviction. If it were dropped, a
            // new counter would restart at 0, and keys from an earlier generation 0 could match
            // old entries again. Size 1 gives the entry a size for caches that enforce a size
            // limit.
            _memoryCache.Set(
                cacheKey,
                generation,
                new MemoryCacheEntryOptions
                {
                    Priority = CacheItemPriority.NeverRemove,
                    Size = 1
                });

            return generation;
        }
    }

    /// <summary>
    /// A mutable per-site counter, shared by reference through its cache entry, so Advance changes
    /// what every later GetDashboardCacheGeneration caller observes.
    /// </summary>
    private sealed class DashboardCacheGeneration
    {
        /// <summary>
        /// Read and written only through Interlocked, so 64-bit reads are never torn, even where
        /// plain long access is not atomic, and concurrent increments are never lost.
        /// </summary>
        private long value;

        internal long Current => Interlocked.Read(ref value);

        internal void Advance()
        {
            // Interlocked.Increment wraps from long.MaxValue to long.MinValue without throwing.
            Interlocked.Increment(ref value);
        }
    }

    /// <summary>
    /// An immutable holder for one generation number. It must be a reference type because
    /// ConditionalWeakTable only accepts class values.
    /// </summary>
    private sealed record DashboardCacheGenerationSnapshot(long Value);

    private static string CreateDashboardCacheGenerationKey(Guid siteMappingId)
    {
        // Guid format N gives 32 hex digits without hyphens. The 'DashboardGeneration' head keeps
        // counter entries apart from report keys, which start 'GoogleAnalytics:Dashboard:'.
        return $"GoogleAnalytics:DashboardGeneration:{siteMappingId:N}";
    }

    private static string CreateDashboardCacheKeyPrefix(Guid siteMappingId)
    {
        // Ends with ':' so the generation can be appended directly: 'GoogleAnalytics:Dashboard:',
        // then 32 hex digits, then ':'.
        return $"{DashboardCacheKeyPrefix}:{siteMappingId:N}:";
    }
}
