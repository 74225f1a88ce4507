/*
 * Social traffic overview result: one item per named date range, with a single currency code for
 * the whole result that is empty by default.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = String.Empty;
    public IEnumerable<SocialTrafficOverviewApiItem> Items { get; set; } = Array.Empty<SocialTrafficOverviewApiItem>();
}
