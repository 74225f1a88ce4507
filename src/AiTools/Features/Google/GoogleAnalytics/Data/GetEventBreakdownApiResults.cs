/*
 * Holds an event breakdown result: the rows, the total row count, a Total object of metric totals
 * and a currency code for money amounts.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Represents the Google Analytics Data API get event breakdown API results response. 
/// </summary>
public record GetEventBreakdownApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>The items in the requested results.</summary>
    public IEnumerable<EventBreakdownApiItem> Items { get; set; }

    /// <summary>The total row count for the requested results.</summary>
    public int RowCount { get; set; }

    /// <summary>The metric totals for the requested results.</summary>
    public EventBreakdownMetricsApiModel Total { get; set; }

    /// <summary>The currency code for the requested results.</summary>
    public string CurrencyCode { get; set; }

    public GetEventBreakdownApiResults()
    {
        Items = [];
        // Total is built through its parameterless constructor, so it is never null on a new
        // result, even when no rows are returned.
        Total = new();
        CurrencyCode = string.Empty;
    }
}
