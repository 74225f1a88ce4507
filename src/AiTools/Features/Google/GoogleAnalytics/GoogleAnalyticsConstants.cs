/*
 * Supplies the API field names, labels, limits and cache key formats used by the analytics
 * feature, grouped into nested records that hold only constants and static read-only collections.
 * The metric and dimension groups are ordinal, case-sensitive sets and lists, so a caller only
 * gets a match with the exact camelCase spelling. Two static methods hold the only logic. One maps
 * a case-insensitive demographic name to its API dimension. The other decides whether a realtime
 * breakdown pairs a dimension with metrics it accepts. The cache key formats are composite format
 * strings whose numbered placeholders callers must fill in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

[SuppressMessage("Major Bug", "S2223:Non-constant static fields should not be visible", Justification = "Feature-owned constants")]
[SuppressMessage("Major Code Smell", "S1133:Deprecated code should be removed", Justification = "Will keep")]
internal class GoogleAnalyticsConstants
{
    /// <summary>
    /// Dimension names as the Data API spells them. They are case-sensitive camelCase text, so
    /// "PagePath" would not equal PagePath.
    /// </summary>
    public record Dimensions
    {
        public const string HostName = "hostName";

        public const string PagePath = "pagePath";

        public const string CountryId = "countryId";

        public const string Country = "country";

        public const string Continent = "continent";

        public const string Region = "region";

        public const string City = "city";

        public const string CityId = "cityId";

        public const string Date = "date";

        public const string DateRange = "dateRange";

        public const string Hour = "hour";

        public const string DeviceCategory = "deviceCategory";

        public const string EventName = "eventName";

        public const string IsKeyEvent = "isKeyEvent";

        public const string Browser = "browser";

        public const string OperatingSystem = "operatingSystem";

        public const string ScreenResolution = "screenResolution";

        public const string FirstUserSource = "firstUserSource";

        public const string SessionSource = "sessionSource";

        public const string SessionMedium = "sessionMedium";

        public const string SessionSourceMedium = "sessionSourceMedium";

        public const string SessionCampaignName = "sessionCampaignName";

        public const string FirstSessionDate = "firstSessionDate";

        public const string SessionManualCampaignName = "sessionManualCampaignName";

        public const string LandingPage = "landingPage";

        public const string UserAgeBracket = "userAgeBracket";

        public const string UserGender = "userGender";

        public const string Language = "language";

        public const string LinkUrl = "linkUrl";

        public const string FileName = "fileName";

        public const string Outbound = "outbound";

        public const string SessionDefaultChannelGroup = "sessionDefaultChannelGroup";

        public const string MinutesAgo = "minutesAgo";

        public const string StreamId = "streamId";

        public const string IsoYearIsoWeek = "isoYearIsoWeek";

        public const string YearMonth = "yearMonth";

        public const string NewVsReturning = "newVsReturning";

        public const string UnifiedScreenName = "unifiedScreenName";

        public const string Cohort = "cohort";

        public const string CohortNthDay = "cohortNthDay";

        public const string CohortNthWeek = "cohortNthWeek";

        public const string CohortNthMonth = "cohortNthMonth";

        /// <summary>
        /// The collection expression keeps the declared order, so iteration yields
        /// sessionSourceMedium first and country last.
        /// </summary>
        public static IReadOnlyCollection<string> EventBreakdownDimensions { get; } =
        [
            SessionSourceMedium,
            SessionCampaignName,
            LandingPage,
            DeviceCategory,
            Country
        ];

        /// <summary>
        /// Ordered like EventBreakdownDimensions. It shares deviceCategory and country with that
        /// list and adds city and language.
        /// </summary>
        public static IReadOnlyCollection<string> AudienceBreakdownDimensions { get; } =
        [
            DeviceCategory,
            Country,
            City,
            Language
        ];

        /// <summary>
        /// Membership test for geographic levels, compared ordinally. A lookup of "city" returns
        /// true, while "City" or "hostName" returns false.
        /// </summary>
        public static IReadOnlySet<string> GeographicLocationDimensions { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            Continent,
            Country,
            Region,
            City
        };
    }

    /// <summary>
    /// Metric names as the Data API spells them. Every set below uses StringComparer.Ordinal, so a
    /// metric is found only under its exact camelCase spelling.
    /// </summary>
    public record Metrics
    {
        public const string ActiveUsers = "activeUsers";

        public const string AdvertiserAdCost = "advertiserAdCost";

        public const string AdvertiserAdCostPerKeyEvent = "advertiserAdCostPerKeyEvent";

        public const string AverageEngagementTimePerSession = "averageEngagementTimePerSession";

        public const string AverageSessionDuration = "averageSessionDuration";

        public const string BounceRate = "bounceRate";

        public const string EventCount = "eventCount";

        public const string EventCountPerUser = "eventCountPerUser";

        public const string EventValue = "eventValue";

        public const string NewUsers = "newUsers";

        public const string Sessions = "sessions";

        public const string EngagedSessions = "engagedSessions";

        public const string EngagementRate = "engagementRate";

        public const string KeyEvents = "keyEvents";

        public const string SessionKeyEventRate = "sessionKeyEventRate";

        public const string ScreenPageViews = "screenPageViews";

        public const string PurchaseRevenue = "purchaseRevenue";

        public const string TotalRevenue = "totalRevenue";

        public const string TotalUsers = "totalUsers";

        public const string UserKeyEventRate = "userKeyEventRate";

        public const string UserEngagementDuration = "userEngagementDuration";

        public const string ScrolledUsers = "scrolledUsers";

        public const string Active1DayUsers = "active1DayUsers";

        public const string Active7DayUsers = "active7DayUsers";

        public const string Active28DayUsers = "active28DayUsers";

        public const string CohortActiveUsers = "cohortActiveUsers";

        public const string CohortTotalUsers = "cohortTotalUsers";

        /// <summary>
        /// Holds sixteen metrics, more than ReportLimits.MaxMetricsPerRequest of 10, so a request
        /// bound by that cap cannot carry the whole set at once.
        /// </summary>
        public static IReadOnlySet<string> TrafficAcquisitionMetricFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            Sessions,
            TotalUsers,
            ActiveUsers,
            EngagedSessions,
            SessionKeyEventRate,
            AverageSessionDuration,
            BounceRate,
            NewUsers,
            KeyEvents,
            PurchaseRevenue,
            TotalRevenue,
            EngagementRate,
            EventCount,
            EventCountPerUser,
            UserKeyEventRate,
            EventValue
        };

        /// <summary>
        /// The smallest group, with only sessions and eventCount. Both are plain counts.
        /// </summary>
        public static IReadOnlySet<string> TrafficTimeDistributionMetricFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            Sessions,
            EventCount
        };

        /// <summary>
        /// Four metrics that mix counts (activeUsers, sessions), a sum (totalRevenue) and a rate
        /// (sessionKeyEventRate).
        /// </summary>
        public static IReadOnlySet<string> GeographicDistributionMetricFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            ActiveUsers,
            Sessions,
            TotalRevenue,
            SessionKeyEventRate
        };

        /// <summary>
        /// Twelve metrics, again above the ten-metric cap. SocialTrafficSessionWeightedFields picks
        /// out the rates and averages among them.
        /// </summary>
        public static IReadOnlySet<string> SocialTrafficMetricFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            Sessions,
            EngagedSessions,
            EngagementRate,
            KeyEvents,
            SessionKeyEventRate,
            AverageEngagementTimePerSession,
            TotalRevenue,
            AverageSessionDuration,
            BounceRate,
            PurchaseRevenue,
            EventCount,
            EventValue
        };

        /// <summary>
        /// Every member is also in SocialTrafficMetricFields. Counts and sums such as Sessions and
        /// EventCount are left out, because a rate or an average from two rows does not combine by
        /// plain addition the way a count does.
        /// </summary>
        public static IReadOnlySet<string> SocialTrafficSessionWeightedFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            EngagementRate,
            SessionKeyEventRate,
            AverageEngagementTimePerSession,
            AverageSessionDuration,
            BounceRate
        };

        /// <summary>
        /// Holds the same twelve metrics as SocialTrafficMetricFields. Both are sets, so the
        /// different listing order has no effect. The two are separate instances, so a change to
        /// one does not carry over to the other.
        /// </summary>
        public static IReadOnlySet<string> AiTrafficSourceMetricFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            Sessions,
            EngagedSessions,
            SessionKeyEventRate,
            AverageSessionDuration,
            AverageEngagementTimePerSession,
            BounceRate,
            KeyEvents,
            PurchaseRevenue,
            TotalRevenue,
            EngagementRate,
            EventCount,
            EventValue
        };

        /// <summary>
        /// Same five members as SocialTrafficSessionWeightedFields, all of them also found in
        /// AiTrafficSourceMetricFields.
        /// </summary>
        public static IReadOnlySet<string> AiTrafficSourceSessionWeightedFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            SessionKeyEventRate,
            AverageSessionDuration,
            AverageEngagementTimePerSession,
            BounceRate,
            EngagementRate
        };

        /// <summary>
        /// Copies TrafficAcquisitionMetricFields and adds AverageEngagementTimePerSession, giving
        /// 16 + 1 = 17 members. Static initializers run in textual order, so this must stay below
        /// TrafficAcquisitionMetricFields. Moved above it, the source would still be null, the
        /// HashSet constructor would throw, and the whole class would fail to initialize.
        /// </summary>
        public static IReadOnlySet<string> DemographicMetricFields { get; } = new HashSet<string>(
            TrafficAcquisitionMetricFields,
            StringComparer.Ordinal)
        {
            AverageEngagementTimePerSession
        };

        /// <summary>
        /// Ten counts and sums, each also in DemographicMetricFields. The other seven members of
        /// that set are the rates and averages, such as BounceRate, EngagementRate and
        /// EventCountPerUser: 17 − 10 = 7.
        /// </summary>
        public static IReadOnlySet<string> DemographicAdditiveMetricFields { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            Sessions,
            TotalUsers,
            ActiveUsers,
            EngagedSessions,
            NewUsers,
            KeyEvents,
            PurchaseRevenue,
            TotalRevenue,
            EventCount,
            EventValue
        };
    }

    /// <summary>
    /// Short demographic names accepted from callers. Each is turned into an API dimension by
    /// ToGoogleDimension.
    /// </summary>
    public record DemographicDimensions
    {
        public const string Age = "age";

        public const string Gender = "gender";

        /// <summary>
        /// Same text as Dimensions.Language, so this name maps to an identical API value.
        /// </summary>
        public const string Language = "language";

        /// <summary>
        /// Lowercases the input with the invariant culture before the switch. So "Age" and "AGE"
        /// both yield "userAgeBracket", and "Gender" yields "userGender". Any other name throws
        /// ArgumentOutOfRangeException. A null argument fails before the switch, in
        /// ToLowerInvariant, with a NullReferenceException.
        /// </summary>
        public static string ToGoogleDimension(string dimension)
        {
            return dimension.ToLowerInvariant() switch
            {
                Age => GoogleAnalyticsConstants.Dimensions.UserAgeBracket,
                Gender => GoogleAnalyticsConstants.Dimensions.UserGender,
                Language => GoogleAnalyticsConstants.Dimensions.Language,
                _ => throw new ArgumentOutOfRangeException(nameof(dimension))
            };
        }

        /// <summary>
        /// Compares with OrdinalIgnoreCase, in line with the lowercasing in ToGoogleDimension. For
        /// these ASCII names, any value this set contains maps without throwing.
        /// </summary>
        public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            Age,
            Gender,
            Language
        };
    }

    /// <summary>
    /// Channel group labels with capitals and spaces. The space in "Organic Search" and "Paid
    /// Social" is part of the value.
    /// </summary>
    public record ChannelGroups
    {
        public const string Direct = "Direct";

        public const string OrganicSearch = "Organic Search";

        public const string Referral = "Referral";

        public const string Email = "Email";

        public const string PaidSearch = "Paid Search";

        public const string OrganicSocial = "Organic Social";

        public const string PaidSocial = "Paid Social";

        /// <summary>
        /// Declared order starts with Organic Search. The two social groups defined above are not
        /// included.
        /// </summary>
        public static IReadOnlyCollection<string> TrafficAcquisitionOverview { get; } =
        [
            OrganicSearch,
            Direct,
            Referral,
            Email,
            PaidSearch
        ];
    }

    /// <summary>
    /// Device values are all lowercase, unlike the capitalized channel group labels.
    /// </summary>
    public record DeviceCategories
    {
        public const string Desktop = "desktop";

        public const string Mobile = "mobile";

        public const string Tablet = "tablet";

        /// <summary>
        /// Exposed as IReadOnlyList, so index 0 is desktop, 1 is mobile and 2 is tablet.
        /// </summary>
        public static IReadOnlyList<string> All { get; } =
        [
            Desktop,
            Mobile,
            Tablet
        ];
    }

    /// <summary>
    /// Sort keys, which are separate from API names. CampaignName is "campaignName", not the
    /// dimension "sessionCampaignName". LandingPage and Country share their text with the dimension
    /// constants of the same name.
    /// </summary>
    public record SortFields
    {
        public const string Value = "value";

        public const string CampaignName = "campaignName";

        public const string Source = "source";

        public const string Medium = "medium";

        public const string ChannelGroup = "channelGroup";

        public const string LandingPage = "landingPage";

        public const string Country = "country";
    }

    /// <summary>
    /// Single label with a capital first letter.
    /// </summary>
    public record DistributionLabels
    {
        public const string Other = "Other";
    }

    /// <summary>
    /// Lowercase text form of true. A comparison against it is case-sensitive unless the caller
    /// picks a case-insensitive comparer.
    /// </summary>
    public record BooleanValues
    {
        public const string True = "true";
    }

    /// <summary>
    /// Holds three kinds of value: display names with capitals, lowercase source values, and bare
    /// domains. Several networks have a second, shorter domain, for example linkedin.com and
    /// lnkd.in.
    /// </summary>
    public record SocialNetworks
    {
        public const string Facebook = "Facebook";

        public const string Instagram = "Instagram";

        public const string LinkedIn = "LinkedIn";

        /// <summary>
        /// The display label for X holds both names with " / " between them. It is the only label
        /// here with spaces or a slash.
        /// </summary>
        public const string X = "X / Twitter";

        /// <summary>
        /// XSource and TwitterSource are the only lowercase source values in this record. No other
        /// network has one.
        /// </summary>
        public const string XSource = "x";

        public const string TwitterSource = "twitter";

        public const string YouTube = "YouTube";

        public const string Reddit = "Reddit";

        public const string TikTok = "TikTok";

        public const string Pinterest = "Pinterest";

        public const string Snapchat = "Snapchat";

        public const string Threads = "Threads";

        public const string WhatsApp = "WhatsApp";

        public const string Telegram = "Telegram";

        public const string Discord = "Discord";

        public const string Twitch = "Twitch";

        public const string FacebookDomain = "facebook.com";

        public const string InstagramDomain = "instagram.com";

        public const string LinkedInDomain = "linkedin.com";

        public const string LinkedInShortDomain = "lnkd.in";

        public const string XDomain = "x.com";

        /// <summary>
        /// X has three domains in all: x.com, twitter.com and the short t.co.
        /// </summary>
        public const string TwitterDomain = "twitter.com";

        public const string TwitterShortDomain = "t.co";

        public const string YouTubeDomain = "youtube.com";

        public const string YouTubeShortDomain = "youtu.be";

        public const string RedditDomain = "reddit.com";

        public const string TikTokDomain = "tiktok.com";

        public const string PinterestDomain = "pinterest.com";

        public const string PinterestShortDomain = "pin.it";

        public const string SnapchatDomain = "snapchat.com";

        public const string ThreadsDomain = "threads.net";

        /// <summary>
        /// Threads is the one network with two full domains, threads.net and threads.com, rather
        /// than a short one.
        /// </summary>
        public const string ThreadsAlternativeDomain = "threads.com";

        public const string WhatsAppDomain = "whatsapp.com";

        public const string WhatsAppShortDomain = "wa.me";

        public const string TelegramDomain = "telegram.me";

        /// <summary>
        /// Telegram pairs telegram.me with the shorter t.me. The two differ only by the "elegram"
        /// part of the host.
        /// </summary>
        public const string TelegramShortDomain = "t.me";

        public const string DiscordDomain = "discord.com";

        public const string DiscordShortDomain = "discord.gg";

        public const string TwitchDomain = "twitch.tv";
    }

    /// <summary>
    /// Date strings used for report ranges: one format, two relative words and one fixed date.
    /// </summary>
    public record DateRanges
    {
        /// <summary>
        /// Composite format: string.Format(XDaysAgo, 7) gives "7daysAgo", and 0 gives "0daysAgo".
        /// </summary>
        public const string XDaysAgo = "{0}daysAgo";

        public const string Today = "today";

        public const string Yesterday = "yesterday";

        /// <summary>
        /// Fixed earliest start date, written in yyyy-MM-dd form.
        /// </summary>
        public const string GaMinStartDate = "2015-08-14";
    }

    /// <summary>
    /// Lowercase names for the two sides of a period comparison.
    /// </summary>
    public record DateRangeNames
    {
        public const string Current = "current";

        public const string Previous = "previous";
    }

    /// <summary>
    /// Lowercase values for the new-versus-returning split.
    /// </summary>
    public record NewVsReturningValues
    {
        public const string New = "new";

        public const string Returning = "returning";
    }

    /// <summary>
    /// Numeric ceilings for report requests, all held as int constants.
    /// </summary>
    public record ReportLimits
    {
        public const int MaxMetricsPerRequest = 10;

        public const int MaxReportRows = 250_000;

        public const int MaxPivotCellsPerRequest = 100_000;

        /// <summary>
        /// A fifth of MaxReportRows: 250,000 / 5 = 50,000.
        /// </summary>
        public const int MaxRowsForTwoDateRanges = 50_000;
    }

    /// <summary>
    /// Realtime settings. Each derived constant is computed from the ones above it, so changing a
    /// base value moves the others with it.
    /// </summary>
    public record Realtime
    {
        /// <summary>
        /// One minute of caching. The key events cache below lasts 300 seconds, five times as long.
        /// </summary>
        public const int CacheDurationSeconds = 60;

        public const int DefaultBreakdownLimit = 10;

        /// <summary>
        /// Five times DefaultBreakdownLimit: 10 × 5 = 50.
        /// </summary>
        public const int MaxBreakdownLimit = 50;

        public const int KeyEventsCacheDurationSeconds = 300;

        /// <summary>
        /// A single placeholder. Formatting with "abc" gives
        /// "GoogleAnalytics:Realtime:Statistics:abc".
        /// </summary>
        public const string StatisticsCacheKeyFormat = "GoogleAnalytics:Realtime:Statistics:{0}";

        public const string TrafficCacheKeyFormat = "GoogleAnalytics:Realtime:Traffic:{0}";

        /// <summary>
        /// Minutes are counted back from 0. A 30-minute window therefore runs from 29 minutes ago
        /// down to 0.
        /// </summary>
        public const int Last30MinutesCount = 30;

        /// <summary>
        /// 30 − 1 = 29. Starting at 30 would cover 31 minutes, from 30 down to 0.
        /// </summary>
        public const int Last30MinutesStartMinutesAgo = Last30MinutesCount - 1;

        public const int CurrentMinute = 0;

        /// <summary>
        /// 0 + 1 = 1, the minute just before the current one.
        /// </summary>
        public const int PreviousMinute = CurrentMinute + 1;

        public const string Last30MinutesRangeName = "last_30_minutes";

        public const string PreviousMinuteRangeName = "previousMinute";

        public const string AggregatedDimensionValuePrefix = "RESERVED_";

        /// <summary>
        /// Concatenated at compile time to "RESERVED_TOTAL". Changing the prefix changes this value
        /// too.
        /// </summary>
        public const string TotalAggregationDimensionValue = AggregatedDimensionValuePrefix + "TOTAL";

        /// <summary>
        /// Returns true only when at least one metric is given and every metric is in the allow
        /// list for the dimension. Example: ("country", ["activeUsers"]) is true; ("country",
        /// ["activeUsers", "screenPageViews"]) is false; ("eventName", []) is false.
        /// </summary>
        public static bool IsSupportedBreakdown(
            string dimension,
            IEnumerable<string> metrics)
        {
            // The switch matches the dimension by exact, case-sensitive text. An unknown or null
            // dimension falls to the empty allow list, which no non-empty metric list can pass.
            // Only unifiedScreenName accepts screenPageViews, and only eventName accepts
            // eventCount and keyEvents.
            string[] allowedMetrics = dimension switch
            {
                GoogleAnalyticsConstants.Dimensions.UnifiedScreenName =>
                [
                    Metrics.ActiveUsers,
                    Metrics.ScreenPageViews,
                ],
                GoogleAnalyticsConstants.Dimensions.Country or
                GoogleAnalyticsConstants.Dimensions.City or
                GoogleAnalyticsConstants.Dimensions.DeviceCategory =>
                [
                    Metrics.ActiveUsers,
                ],
                GoogleAnalyticsConstants.Dimensions.EventName =>
                [
                    Metrics.EventCount,
                    Metrics.KeyEvents,
                ],
                _ => Array.Empty<string>(),
            };
            // Enumerates the metrics once, so the length check and All do not walk the source
            // twice. A null metrics argument throws ArgumentNullException here.
            var inputMetrics = metrics.ToArray();

            // Without the length check, All on an empty array returns true. An empty metric list
            // would then pass for every dimension, even one with an empty allow list. Duplicate
            // metrics are accepted as long as each is allowed.
            return inputMetrics.Length != 0 &&
                inputMetrics.All(metric => allowedMetrics.Contains(metric, StringComparer.Ordinal));
        }
    }

    /// <summary>
    /// Dashboard limits come in Default and Max pairs. Most defaults are 5 and most maxima are 100.
    /// </summary>
    public record Dashboard
    {
        public const int DefaultDemographicPerformanceLimit = 20;

        /// <summary>
        /// Equal to the default of 20, so this limit cannot be raised above its default.
        /// </summary>
        public const int MaxDemographicPerformanceLimit = DefaultDemographicPerformanceLimit;

        public const int DefaultTopSocialLandingPagesLimit = 5;

        public const int MaxTopSocialLandingPagesLimit = 100;

        public const int DefaultSocialTrafficTrendLimit = 5;

        public const int MaxSocialTrafficTrendLimit = 100;

        public const int DefaultAiTrafficSourceTrendLimit = 5;

        public const int MaxAiTrafficSourceTrendLimit = 100;

        public const int DefaultAiTrafficSourceShareLimit = 5;

        public const int MaxAiTrafficSourceShareLimit = 100;

        public const int DefaultCampaignSessionsTrendLimit = 5;

        public const int MaxCampaignSessionsTrendLimit = 100;

        /// <summary>
        /// Defaults to 6 rather than 5, as DefaultDemographicDistributionLimit does.
        /// </summary>
        public const int DefaultSourceMediumDistributionLimit = 6;

        public const int MaxSourceMediumDistributionLimit = 100;

        public const int DefaultTrafficSourcesLimit = 5;

        public const int MaxTrafficSourcesLimit = 100;

        public const int DefaultTrafficAcquisitionSourceMediumLimit = 5;

        public const int MaxTrafficAcquisitionSourceMediumLimit = 100;

        public const int DefaultTrafficAcquisitionChannelTrendLimit = 5;

        public const int MaxTrafficAcquisitionChannelTrendLimit = 100;

        public const int DefaultLandingPageTrendLimit = 5;

        public const int MaxLandingPageTrendLimit = 100;

        public const int DefaultLandingPageDistributionLimit = 5;

        public const int MaxLandingPageDistributionLimit = 100;

        public const int DefaultTopReferrersLimit = 5;

        public const int MaxTopReferrersLimit = 100;

        public const int DefaultTopSearchEnginesLimit = 5;

        public const int MaxTopSearchEnginesLimit = 100;

        public const int DefaultKeyEventContributionLimit = 5;

        public const int MaxKeyEventContributionLimit = 100;

        public const int DefaultDemographicTrendLimit = 5;

        public const int MaxDemographicTrendLimit = 100;

        public const int DefaultDemographicDistributionLimit = 6;

        public const int MaxDemographicDistributionLimit = 100;

        /// <summary>
        /// The only page-size default here, at 10. Its maximum comes from MaxDashboardPageSize
        /// below.
        /// </summary>
        public const int DefaultEventBreakdownPageSize = 10;

        public const int MaxDashboardPageSize = 100;

        public const int MaxDashboardPage = 21_474_837;

        /// <summary>
        /// An alias. Changing MaxDashboardPageSize changes this cap as well.
        /// </summary>
        public const int MaxEventBreakdownPageSize = MaxDashboardPageSize;
    }

    /// <summary>
    /// Per-page insight settings: limits, status and scope words, metric names, cache segment names
    /// and event names.
    /// </summary>
    public record PageInsights
    {
        public const int DefaultAudienceBreakdownLimit = 5;

        public const int MaxAudienceBreakdownLimit = 100;

        /// <summary>
        /// Two status words, "available" and "noData", the second in camelCase.
        /// </summary>
        public const string StatusAvailable = "available";

        public const string StatusNoData = "noData";

        public const string ScopePage = "page";

        public const string ScopePageTitle = "pageTitle";

        public const string MetricViews = "views";

        /// <summary>
        /// Metric names come in pairs: a camelCase form and a "Normalized" form. The normalized
        /// form equals ToLowerInvariant of the camelCase one, for example "engagedSessions" becomes
        /// "engagedsessions". "views" is already lowercase and has no pair. Renaming one side of a
        /// pair requires renaming the other.
        /// </summary>
        public const string MetricAverageEngagementTimeSeconds = "avgEngagementTimeSeconds";

        public const string MetricAverageEngagementTimeSecondsNormalized = "avgengagementtimeseconds";

        public const string MetricEngagedSessions = "engagedSessions";

        public const string MetricEngagedSessionsNormalized = "engagedsessions";

        public const string MetricKeyEvents = "keyEvents";

        public const string MetricKeyEventsNormalized = "keyevents";

        /// <summary>
        /// Unit words, "count" and "seconds".
        /// </summary>
        public const string MetricCount = "count";

        public const string MetricSeconds = "seconds";

        /// <summary>
        /// A one-character separator, the control character U+001F, instead of a printable
        /// character such as the ':' used in the cache keys.
        /// </summary>
        public const string DimensionValueSeparator = "\u001F";

        /// <summary>
        /// Short segment names: "overview", "trend" and "breakdown".
        /// </summary>
        public const string CacheOverview = "overview";

        public const string CacheTrend = "trend";

        public const string CacheBreakdown = "breakdown";

        /// <summary>
        /// Event names in lowercase snake_case. "file_download" keeps its underscore.
        /// </summary>
        public const string EventClick = "click";

        public const string EventFileDownload = "file_download";

        /// <summary>
        /// Order is views, average engagement time, engaged sessions, then key events. The list
        /// uses the camelCase forms, not the normalized ones.
        /// </summary>
        public static IReadOnlyList<string> ContentTrendMetricOptions { get; } =
        [
            MetricViews,
            MetricAverageEngagementTimeSeconds,
            MetricEngagedSessions,
            MetricKeyEvents,
        ];

        /// <summary>
        /// Both dimensions pass Realtime.IsSupportedBreakdown, but only with activeUsers as the
        /// metric.
        /// </summary>
        public static IReadOnlyList<string> RealtimeBreakdownDimensions { get; } =
        [
            GoogleAnalyticsConstants.Dimensions.Country,
            GoogleAnalyticsConstants.Dimensions.DeviceCategory,
        ];
    }

    /// <summary>
    /// Cache lifetimes and key formats. Every key is a colon-separated string filled with
    /// string.Format. If fewer arguments are supplied than the highest placeholder index plus one,
    /// formatting throws FormatException. Extra arguments are ignored.
    /// </summary>
    public record DataApi
    {
        /// <summary>
        /// 24 × 60 × 60 = 86,400 seconds, one day.
        /// </summary>
        public const int CacheDurationSeconds = 86_400;

        /// <summary>
        /// An alias, so page insight entries always live exactly as long as CacheDurationSeconds.
        /// </summary>
        public const int PageInsightsCacheDurationSeconds = CacheDurationSeconds;

        /// <summary>
        /// Six placeholders, {0} to {5}. Keys built from the same values are identical, so two
        /// entries differ only through the values filled in.
        /// </summary>
        public const string PageAudienceOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageAudienceOverview:{0}:{1}:{2}:{3}:{4}:{5}";

        /// <summary>
        /// Ten placeholders, {0} to {9}. Formatting with only six arguments throws FormatException.
        /// </summary>
        public const string PageAudienceBreakdownCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageAudienceBreakdown:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}";

        public const string PageContentOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageContentOverview:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string PageContentTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageContentTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        /// <summary>
        /// The one key without the "DataApi:" segment. Its keys start with
        /// "GoogleAnalytics:PageRealtime:" instead.
        /// </summary>
        public const string PageRealtimeCacheKeyFormat =
            "GoogleAnalytics:PageRealtime:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string PageContentEventBreakdownCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageContentEventBreakdown:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}";

        /// <summary>
        /// Five placeholders, {0} to {4}. The fixed part is
        /// "GoogleAnalytics:DataApi:FirstUserSources:".
        /// </summary>
        public const string FirstUserSourcesCacheKeyFormat =
            "GoogleAnalytics:DataApi:FirstUserSources:{0}:{1}:{2}:{3}:{4}";

        public const string SocialTrafficCacheKeyFormat =
            "GoogleAnalytics:DataApi:SocialTraffic:{0}:{1}:{2}:{3}";

        public const string SocialTrafficOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:SocialTrafficOverview:{0}:{1}:{2}:{3}";

        public const string SocialTrafficOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:SocialTrafficOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string AiTrafficOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:AiTrafficOverview:{0}:{1}:{2}:{3}";

        public const string AiTrafficOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:AiTrafficOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        /// <summary>
        /// Eight placeholders, one more than AiTrafficSourceTrendSourcesCacheKeyFormat, which has
        /// seven.
        /// </summary>
        public const string AiTrafficSourceTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:AiTrafficSourceTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}";

        public const string AiTrafficSourceTrendSourcesCacheKeyFormat =
            "GoogleAnalytics:DataApi:AiTrafficSourceTrendSources:{0}:{1}:{2}:{3}:{4}:{5}:{6}";

        public const string AiTrafficSourceShareCacheKeyFormat =
            "GoogleAnalytics:DataApi:AiTrafficSourceShare:{0}:{1}:{2}:{3}:{4}";

        public const string SocialTrafficTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:SocialTrafficTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}";

        public const string SocialTrafficByNetworkCacheKeyFormat =
            "GoogleAnalytics:DataApi:SocialTrafficByNetwork:{0}:{1}:{2}:{3}:{4}";

        public const string TopSocialCampaignsCacheKeyFormat =
            "GoogleAnalytics:DataApi:TopSocialCampaigns:{0}:{1}:{2}:{3}:{4}";

        public const string TopSocialLandingPagesCacheKeyFormat =
            "GoogleAnalytics:DataApi:TopSocialLandingPages:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string SocialTrafficByDeviceCacheKeyFormat =
            "GoogleAnalytics:DataApi:SocialTrafficByDevice:{0}:{1}:{2}:{3}:{4}";

        public const string TrafficAcquisitionTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TrafficAcquisitionConversionRateCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionConversionRate:{0}:{1}:{2}:{3}:{4}";

        public const string TrafficAcquisitionOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionOverview:{0}:{1}:{2}:{3}:{4}";

        public const string TrafficAcquisitionChannelOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionChannelOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}";

        public const string TrafficAcquisitionOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TrafficAcquisitionSourceMediumOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumOverview:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}";

        /// <summary>
        /// Ten placeholders, two more than TrafficAcquisitionSourceMediumOverviewCacheKeyFormat.
        /// </summary>
        public const string TrafficAcquisitionSourceMediumOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}";

        public const string TrafficAcquisitionChannelPerformanceCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionChannelPerformance:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}";

        /// <summary>
        /// Twelve placeholders, {0} to {11}, the most of any format here, together with
        /// GeographicLocationPerformanceCacheKeyFormat.
        /// </summary>
        public const string TrafficAcquisitionSourceMediumPerformanceCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumPerformance:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}:{11}";

        public const string TrafficAcquisitionSourceMediumDistributionCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficAcquisitionSourceMediumDistribution:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TrafficTimeDistributionCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficTimeDistribution:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string RetentionOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:RetentionOverview:{0}:{1}:{2}:{3}";

        public const string RetentionOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:RetentionOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string RetentionUserMixOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:RetentionUserMixOverview:{0}:{1}:{2}:{3}";

        public const string RetentionUserMixTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:RetentionUserMixTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string RetentionCohortCacheKeyFormat =
            "GoogleAnalytics:DataApi:RetentionCohort:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string LandingPageOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:LandingPageOverview:{0}:{1}:{2}:{3}";

        public const string LandingPageOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:LandingPageOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string LandingPageTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:LandingPageTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}";

        public const string LandingPageDistributionCacheKeyFormat =
            "GoogleAnalytics:DataApi:LandingPageDistribution:{0}:{1}:{2}:{3}:{4}";

        public const string GeographicCoverageCacheKeyFormat =
            "GoogleAnalytics:DataApi:GeographicCoverage:{0}:{1}:{2}:{3}:{4}";

        public const string GeographicDistributionCacheKeyFormat =
            "GoogleAnalytics:DataApi:GeographicDistribution:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}";

        /// <summary>
        /// Twelve placeholders, {0} to {11}. Each one must be supplied, in order, for the key to
        /// form.
        /// </summary>
        public const string GeographicLocationPerformanceCacheKeyFormat =
            "GoogleAnalytics:DataApi:GeographicLocationPerformance:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}:{11}";

        public const string GeographicLocationDetailOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:GeographicLocationDetailOverview:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}";

        public const string GeographicLocationAcquisitionMixCacheKeyFormat =
            "GoogleAnalytics:DataApi:GeographicLocationAcquisitionMix:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string GeographicLocationDevicePerformanceCacheKeyFormat =
            "GoogleAnalytics:DataApi:GeographicLocationDevicePerformance:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TechnologyDeviceOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:TechnologyDeviceOverview:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TechnologyBrowserOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:TechnologyBrowserOverview:{0}:{1}:{2}:{3}";

        public const string TechnologyBrowserOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:TechnologyBrowserOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TopScreenResolutionCacheKeyFormat =
            "GoogleAnalytics:DataApi:TopScreenResolution:{0}:{1}:{2}:{3}";

        public const string TopScreenResolutionTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:TopScreenResolutionTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string CampaignKpisCacheKeyFormat =
            "GoogleAnalytics:DataApi:CampaignKpis:{0}:{1}:{2}:{3}";

        public const string CampaignKpisTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:CampaignKpisTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string CampaignSessionsTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:CampaignSessionsTrend:{0}:{1}:{2}:{3}:{4}:{5}";

        public const string TopReferrersCacheKeyFormat =
            "GoogleAnalytics:DataApi:TopReferrers:{0}:{1}:{2}:{3}:{4}";

        public const string TopSearchEnginesCacheKeyFormat =
            "GoogleAnalytics:DataApi:TopSearchEngines:{0}:{1}:{2}:{3}:{4}";

        public const string TrafficSourcesCacheKeyFormat =
            "GoogleAnalytics:DataApi:TrafficSources:{0}:{1}:{2}:{3}:{4}";

        public const string PageTopEventsCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageTopEvents:{0}:{1}:{2}:{3}:{4}:{5}:{6}";

        /// <summary>
        /// Eight placeholders, one more than PageTopEventsCacheKeyFormat.
        /// </summary>
        public const string PageTopEventsComparisonCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageTopEventsComparison:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}";

        public const string PageDeviceCategoriesCacheKeyFormat =
            "GoogleAnalytics:DataApi:PageDeviceCategories:{0}:{1}:{2}:{3}:{4}";

        public const string EventOverviewCacheKeyFormat =
            "GoogleAnalytics:DataApi:EventOverview:{0}:{1}:{2}:{3}:{4}";

        public const string EventOverviewTrendCacheKeyFormat =
            "GoogleAnalytics:DataApi:EventOverviewTrend:{0}:{1}:{2}:{3}:{4}:{5}:{6}";

        /// <summary>
        /// Eleven placeholders, {0} to {10}. A twelfth argument would be ignored.
        /// </summary>
        public const string EventBreakdownCacheKeyFormat =
            "GoogleAnalytics:DataApi:EventBreakdown:{0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}:{8}:{9}:{10}";

        /// <summary>
        /// Five placeholders. The fixed part is "GoogleAnalytics:DataApi:KeyEventContribution:".
        /// </summary>
        public const string KeyEventContributionCacheKeyFormat =
            "GoogleAnalytics:DataApi:KeyEventContribution:{0}:{1}:{2}:{3}:{4}";
    }
}
