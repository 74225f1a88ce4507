/*
 * Result shape for a page's views split by device category, with the overall view total and one
 * item per category.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageDeviceCategoriesApiResults : GoogleAnalyticsDataApiResults
{
    public int TotalViews { get; set; }

    public IEnumerable<PageDeviceCategoryApiItem> Items { get; set; } = System.Array.Empty<PageDeviceCategoryApiItem>();
}

public record PageDeviceCategoryApiItem
{
    /// <summary>
    /// Starts as an empty string, not null.
    /// </summary>
    public string DeviceCategory { get; set; } = string.Empty;

    public int Views { get; set; }
}
