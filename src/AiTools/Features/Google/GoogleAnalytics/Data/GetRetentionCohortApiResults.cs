/*
 * Cohort result listing per-cohort activity rows; Items defaults to an empty sequence.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionCohortApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<RetentionCohortApiItem> Items { get; set; } = [];
}
