/*
 * Key-event contribution result: an overall key-event total plus per-event counts, where Items is
 * an empty array rather than null until set.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetKeyEventContributionApiResults : GoogleAnalyticsDataApiResults
{
    public int TotalKeyEvents { get; set; }
    public IEnumerable<KeyEventContributionApiItem> Items { get; set; } = Array.Empty<KeyEventContributionApiItem>();
}
