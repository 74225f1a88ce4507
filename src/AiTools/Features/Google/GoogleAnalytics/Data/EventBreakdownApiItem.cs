/*
 * One event-breakdown row, holding counts and value for a single dimension value, whose text
 * defaults to an empty string.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record EventBreakdownApiItem
{
    public string DimensionValue { get; set; } = String.Empty;
    public int EventCount { get; set; }
    public int ActiveUsers { get; set; }
    public int KeyEvents { get; set; }
    public decimal EventValue { get; set; }
}
