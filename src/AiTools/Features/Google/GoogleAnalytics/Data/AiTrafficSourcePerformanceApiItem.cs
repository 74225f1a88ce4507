/*
 * Performance row for one traffic source: session and event counts are integers, while rates,
 * durations, revenue and event value are decimals, so fractional figures keep their precision.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record AiTrafficSourcePerformanceApiItem
{
    /// <summary>
    /// Defaults to an empty string rather than null.
    /// </summary>
    public string Source { get; set; } = String.Empty;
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
