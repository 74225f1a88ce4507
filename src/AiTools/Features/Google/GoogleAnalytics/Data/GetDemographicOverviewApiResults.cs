/*
 * Holds a demographic overview result: a currency code and metric items, each named by its date
 * range.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record GetDemographicOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<DemographicOverviewApiItem> Items { get; set; } = [];
}
