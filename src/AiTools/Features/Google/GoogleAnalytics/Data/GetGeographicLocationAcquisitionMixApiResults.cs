/*
 * Gives a location's acquisition mix as sessions per channel group, with total sessions reported
 * alongside the items.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicLocationAcquisitionMixApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public int TotalSessions { get; set; }

    public IEnumerable<GeographicLocationAcquisitionMixApiItem> Items { get; set; } = [];
}
