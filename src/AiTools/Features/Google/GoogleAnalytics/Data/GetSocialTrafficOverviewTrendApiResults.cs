/*
 * Social traffic trend result: a sequence of trend items plus one currency code for the whole
 * result, with both starting empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = String.Empty;
    public IEnumerable<SocialTrafficOverviewTrendApiItem> Items { get; set; } = Array.Empty<SocialTrafficOverviewTrendApiItem>();
}
