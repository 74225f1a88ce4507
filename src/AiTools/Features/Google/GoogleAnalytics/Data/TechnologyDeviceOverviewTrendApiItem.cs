/*
 * Ties one trend date range to inherited traffic metrics and a per-device breakdown.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyDeviceOverviewTrendApiItem : TrafficOverviewMetricsApiModel
{
    /// <summary>
    /// Null until a caller assigns it; default! only silences nullability warnings.
    /// </summary>
    public DateRange DateRange { get; set; } = default!;

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public IEnumerable<TechnologyDeviceMetricsApiItem> Devices { get; set; } = [];
}
