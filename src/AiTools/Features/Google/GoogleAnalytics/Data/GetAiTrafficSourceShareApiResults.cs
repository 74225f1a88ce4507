/*
 * The AI traffic share result lists per-source items with the overall session total beside them.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficSourceShareApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>
    /// Set on its own; nothing here derives it from Items.
    /// </summary>
    public int TotalSessions { get; set; }
    public IEnumerable<AiTrafficSourceShareApiItem> Items { get; set; } = Array.Empty<AiTrafficSourceShareApiItem>();
}
