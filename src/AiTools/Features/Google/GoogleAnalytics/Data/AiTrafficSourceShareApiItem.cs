/*
 * Pairs a traffic source name with its session count for share breakdowns.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record AiTrafficSourceShareApiItem
{
    public string Source { get; set; } = String.Empty;
    public int Sessions { get; set; }
}
