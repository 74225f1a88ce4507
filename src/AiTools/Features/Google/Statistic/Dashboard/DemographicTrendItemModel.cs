/*
 * One trend value: the metric's Value for one DimensionValue, such as an age group, within one
 * Shared.DateRange.
 */
using EPiServer;
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicTrendItemModel
{
    public Shared.DateRange DateRange { get; set; }
    public string DimensionValue { get; set; } = string.Empty;
    public decimal Value { get; set; }

    /// <summary>
    /// Use DateRange instead.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
