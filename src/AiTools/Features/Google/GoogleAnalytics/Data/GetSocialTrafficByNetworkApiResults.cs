/*
 * Holds social traffic by network: a currency code and a list of SocialTrafficByNetworkApiItem
 * entries, both empty by default.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficByNetworkApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<SocialTrafficByNetworkApiItem> Items { get; set; } = [];
}
