/*
 * Holds an event performance result: a list of per-event rows, plus the total row count and a
 * currency code for the money figures. Each row has an event name, a key-event flag and the full
 * shared traffic metric set.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Represents the Google Analytics Data API get event performance API results response. 
/// </summary>
public record GetEventPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>The items in the requested results.</summary>
    public IEnumerable<EventPerformanceApiItem> Items { get; set; }

    /// <summary>The total row count for the requested results.</summary>
    public int RowCount { get; set; }

    /// <summary>The currency code for the requested results.</summary>
    public string CurrencyCode { get; set; }

    /// <summary>
    /// Starts with an empty list and an empty currency code, so Items can be enumerated and
    /// CurrencyCode read without null checks when no rows are returned.
    /// </summary>
    public GetEventPerformanceApiResults()
    {
        Items = [];
        CurrencyCode = string.Empty;
    }
}

/// <summary>
/// Represents a Google Analytics Data API event performance row.
/// </summary>
public record EventPerformanceApiItem : TrafficPerformanceMetricsApiModel
{
    /// <summary>The name of the event for the requested period.</summary>
    public string EventName { get; set; }

    /// <summary>Whether the event is a key event for the requested period.</summary>
    public bool IsKeyEvent { get; set; }

    public EventPerformanceApiItem()
    {
        EventName = string.Empty;
    }
}
