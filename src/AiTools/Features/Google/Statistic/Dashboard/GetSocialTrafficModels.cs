/*
 * Response models for the social traffic dashboard reports. They cover an overview with current
 * and previous metrics plus a trend, per-network trend series, and breakdowns by network,
 * campaign, landing page and device. Each report's data model is wrapped in a
 * GoogleAnalyticsResultDataResponse subclass and carries a currency code for its revenue and value
 * fields. Collections default to empty and strings to empty, so a model built without data holds
 * empty lists and strings, not nulls.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Adds no members, so social metrics have exactly the shape of the traffic overview metrics.
/// </summary>
public class SocialTrafficMetricsModel : TrafficOverviewMetricsModel;

public class SocialTrafficModel
{
    public GscPeriodType PeriodType { get; set; }

    public string CurrencyCode { get; set; } = string.Empty;

    /// <summary>
    /// Current and Previous both start as new empty instances, so readers need no null check even
    /// when no data was filled in.
    /// </summary>
    public SocialTrafficMetricsModel Current { get; set; } = new();

    public SocialTrafficMetricsModel Previous { get; set; } = new();

    /// <summary>
    /// One entry per trend step, each holding the full metric set for its span.
    /// </summary>
    public IEnumerable<SocialTrafficMetricsTrendItemModel> Trend { get; set; } = [];
}

/// <summary>
/// A trend item is a full metrics set plus the span it covers.
/// </summary>
public class SocialTrafficMetricsTrendItemModel : SocialTrafficMetricsModel
{
    public DateRange? DateRange { get; set; }

    /// <summary>
    /// Marked obsolete in favour of DateRange, which can express a span rather than a single
    /// moment; DateRange is nullable, so readers must handle its absence.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

public class GetSocialTrafficResponse : GoogleAnalyticsResultDataResponse<SocialTrafficModel>;

public class SocialTrafficTrendModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    /// <summary>
    /// Names the metric that every point's Value holds; the default matches the trend input's
    /// default.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    public IEnumerable<SocialTrafficNetworkTrendModel> Networks { get; set; } = [];
}

public class SocialTrafficNetworkTrendModel
{
    public string Network { get; set; } = string.Empty;

    /// <summary>
    /// One series per network; the points within it follow the trend steps.
    /// </summary>
    public IEnumerable<SocialTrafficTrendPointModel> Points { get; set; } = [];
}

public class SocialTrafficTrendPointModel
{
    public DateRange? DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    /// <summary>
    /// Decimal, so it can carry a count, a rate or a money amount, depending on which metric was
    /// chosen.
    /// </summary>
    public decimal Value { get; set; }
}

public class GetSocialTrafficTrendResponse : GoogleAnalyticsResultDataResponse<SocialTrafficTrendModel>;

public class SocialTrafficByNetworkModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<SocialTrafficByNetworkItemModel> Networks { get; set; } = [];
}

/// <summary>
/// Counts are int, while rates, durations and money amounts are decimal. The same field set repeats
/// in the campaign, landing page and device items.
/// </summary>
public class SocialTrafficByNetworkItemModel
{
    public string Network { get; set; } = string.Empty;

    public int Sessions { get; set; }

    public int EngagedSessions { get; set; }

    public decimal SessionKeyEventRate { get; set; }

    public decimal AverageSessionDuration { get; set; }

    public decimal AverageEngagementTimePerSession { get; set; }

    public decimal BounceRate { get; set; }

    public int KeyEvents { get; set; }

    /// <summary>
    /// Money fields are in the model's CurrencyCode.
    /// </summary>
    public decimal PurchaseRevenue { get; set; }

    public decimal TotalRevenue { get; set; }

    public decimal EngagementRate { get; set; }

    public int EventCount { get; set; }

    public decimal EventValue { get; set; }
}

public class GetSocialTrafficByNetworkResponse : GoogleAnalyticsResultDataResponse<SocialTrafficByNetworkModel>;

public class TopSocialCampaignsModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<TopSocialCampaignItemModel> Campaigns { get; set; } = [];
}

/// <summary>
/// Each row carries both Campaign and Network alongside the shared metric fields.
/// </summary>
public class TopSocialCampaignItemModel
{
    public string Campaign { get; set; } = string.Empty;

    public string Network { get; set; } = string.Empty;

    public int Sessions { get; set; }

    public int EngagedSessions { get; set; }

    public decimal SessionKeyEventRate { get; set; }

    public decimal AverageSessionDuration { get; set; }

    public decimal AverageEngagementTimePerSession { get; set; }

    public decimal BounceRate { get; set; }

    public int KeyEvents { get; set; }

    public decimal PurchaseRevenue { get; set; }

    public decimal TotalRevenue { get; set; }

    public decimal EngagementRate { get; set; }

    public int EventCount { get; set; }

    public decimal EventValue { get; set; }
}

public class GetTopSocialCampaignsResponse : GoogleAnalyticsResultDataResponse<TopSocialCampaignsModel>;

public class TopSocialLandingPagesModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<TopSocialLandingPageItemModel> LandingPages { get; set; } = [];
}

public class TopSocialLandingPageItemModel
{
    /// <summary>
    /// Holds the landing page value as reported for the row.
    /// </summary>
    public string LandingPage { get; set; } = string.Empty;

    public int Sessions { get; set; }

    public int EngagedSessions { get; set; }

    public decimal SessionKeyEventRate { get; set; }

    public decimal AverageSessionDuration { get; set; }

    public decimal AverageEngagementTimePerSession { get; set; }

    public decimal BounceRate { get; set; }

    public int KeyEvents { get; set; }

    public decimal PurchaseRevenue { get; set; }

    public decimal TotalRevenue { get; set; }

    public decimal EngagementRate { get; set; }

    public int EventCount { get; set; }

    public decimal EventValue { get; set; }
}

public class GetTopSocialLandingPagesResponse : GoogleAnalyticsResultDataResponse<TopSocialLandingPagesModel>;

public class SocialTrafficByDeviceModel
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<SocialTrafficByDeviceItemModel> Devices { get; set; } = [];
}

public class SocialTrafficByDeviceItemModel
{
    /// <summary>
    /// Holds the device category label as reported for the row.
    /// </summary>
    public string DeviceCategory { get; set; } = string.Empty;

    public int Sessions { get; set; }

    public int EngagedSessions { get; set; }

    public decimal SessionKeyEventRate { get; set; }

    public decimal AverageSessionDuration { get; set; }

    public decimal AverageEngagementTimePerSession { get; set; }

    public decimal BounceRate { get; set; }

    public int KeyEvents { get; set; }

    public decimal PurchaseRevenue { get; set; }

    public decimal TotalRevenue { get; set; }

    public decimal EngagementRate { get; set; }

    public int EventCount { get; set; }

    public decimal EventValue { get; set; }
}

public class GetSocialTrafficByDeviceResponse : GoogleAnalyticsResultDataResponse<SocialTrafficByDeviceModel>;
