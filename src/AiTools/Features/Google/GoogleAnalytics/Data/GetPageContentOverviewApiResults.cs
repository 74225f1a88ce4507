namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Result for page content overview
/// </summary>
public record GetPageContentOverviewApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>Report rows.</summary>
    public IEnumerable<GetPageContentOverviewApiItem> Items { get; set; } = [];
}

/// <summary>
/// Each item in the <see cref="GetPageContentOverviewApiResults"/> result
/// </summary>
public record GetPageContentOverviewApiItem
{
    /// <summary>Date range name (e.g. "date_range_0").</summary>
    public string DateRangeName { get; set; } = string.Empty;

    /// <summary>Total page views.</summary>
    public long Views { get; set; }

    /// <summary>Total engagement duration in seconds.</summary>
    public decimal EngagementDurationSeconds { get; set; }

    /// <summary>Active users.</summary>
    public long ActiveUsers { get; set; }

    /// <summary>Total sessions.</summary>
    public long Sessions { get; set; }

    /// <summary>Engaged sessions.</summary>
    public long EngagedSessions { get; set; }

    /// <summary>Key events.</summary>
    public long KeyEvents { get; set; }

    /// <summary>Engagement rate (0.0–1.0).</summary>
    public decimal EngagementRate { get; set; }

    /// <summary>Bounce rate (0.0–1.0).</summary>
    public decimal BounceRate { get; set; }
}
