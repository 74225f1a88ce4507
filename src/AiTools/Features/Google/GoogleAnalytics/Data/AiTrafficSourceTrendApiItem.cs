/*
 * One point in a per-source trend series: a source name, its date range, a decimal value and a
 * session count.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record AiTrafficSourceTrendApiItem
{
    public string Source { get; set; } = String.Empty;
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public decimal Value { get; set; }
    public int Sessions { get; set; }
}
