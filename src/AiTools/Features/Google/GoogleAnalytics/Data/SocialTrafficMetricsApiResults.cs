/*
 * Record holding social traffic figures for one named date range; counts are integers while
 * averages and rates are decimals.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record SocialTrafficMetricsApiResults
{
    /// <summary>
    /// Starts as an empty string rather than null until a caller sets it.
    /// </summary>
    public string DateRangeName { get; set; } = String.Empty;
    public DateRange DateRange { get; set; }
    public int Sessions { get; set; }
    public int EngagedSessions { get; set; }
    public int NewUsers { get; set; }
    public int KeyEvents { get; set; }
    public decimal AverageEngagementTimePerSession { get; set; }
    public decimal SessionKeyEventRate { get; set; }
}
