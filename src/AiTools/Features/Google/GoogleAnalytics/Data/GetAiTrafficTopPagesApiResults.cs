/*
 * The result for the top pages by AI traffic lists page items with a session total and a row
 * count.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficTopPagesApiResults : GoogleAnalyticsDataApiResults
{
    public int TotalSessions { get; set; }
    /// <summary>
    /// Set separately from Items; nothing here ties it to the number of items listed.
    /// </summary>
    public int RowCount { get; set; }
    public IEnumerable<AiTrafficTopPageApiItem> Items { get; set; } = Array.Empty<AiTrafficTopPageApiItem>();
}
