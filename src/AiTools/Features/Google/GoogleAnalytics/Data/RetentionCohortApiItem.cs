/*
 * Activity counts for one cohort at one offset, identified by cohort name and period.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RetentionCohortApiItem
{
    public string CohortName { get; set; } = string.Empty;
    public DateRange DateRange { get; set; }
    public int Offset { get; set; }
    /// <summary>
    /// No ratio of active to total users is computed here; both counts are stored as given.
    /// </summary>
    public int CohortActiveUsers { get; set; }
    public int CohortTotalUsers { get; set; }
}
