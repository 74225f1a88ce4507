/*
 * One row of new versus returning user counts, labelled by a range name and period.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RetentionUserMixApiItem
{
    public string DateRangeName { get; set; } = string.Empty;
    public DateRange DateRange { get; set; }

    /// <summary>
    /// Using Date draws a compiler warning; DateRange holds the period instead.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
    public int NewUsers { get; set; }
    public int ReturningUsers { get; set; }
    public int TotalUsers { get; set; }
}
