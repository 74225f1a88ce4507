/*
 * One point in a demographic trend, pairing a period and a dimension value with that value's
 * metric for the period.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record DemographicTrendApiItem
{
    /// <summary>
    /// Stays the default range until the creator assigns it.
    /// </summary>
    public DateRange DateRange { get; set; } = default!;

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public string DimensionValue { get; set; } = string.Empty;
    public decimal Value { get; set; }
}
