/*
 * Social traffic result holding one metrics entry per date range, defaulting to an empty sequence
 * when nothing is assigned.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<SocialTrafficMetricsApiResults> MetricsByDateRange { get; set; } = Array.Empty<SocialTrafficMetricsApiResults>();
}
