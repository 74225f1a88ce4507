/*
 * One realtime breakdown row: a dimension value, an optional country and named metric counts.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RealtimeBreakdownApiItem
{
    public string? DimensionValue
    {
        get;
        set;
    } = string.Empty;

    public string? Country
    {
        get;
        set;
    }

    /// <summary>
    /// Keys are compared ordinally, so lookups are case-sensitive.
    /// </summary>
    public Dictionary<string, long> Values
    {
        get;
        set;
    } = new(StringComparer.Ordinal);
}
