/*
 * One trend point of per-browser metrics, identified by its date range.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyBrowserOverviewTrendApiItem
{
    /// <summary>
    /// Null until a caller assigns it; default! only silences nullability warnings.
    /// </summary>
    public DateRange DateRange { get; set; } = default!;

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public IEnumerable<TechnologyBrowserMetricsApiItem> Browsers { get; set; } = [];
}
