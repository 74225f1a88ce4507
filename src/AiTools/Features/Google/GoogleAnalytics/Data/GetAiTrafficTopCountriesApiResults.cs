/*
 * The result for the top countries by AI traffic lists country items with a session total and a
 * row count.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficTopCountriesApiResults : GoogleAnalyticsDataApiResults
{
    public int TotalSessions { get; set; }
    /// <summary>
    /// Set separately from Items; nothing here ties it to the number of items listed.
    /// </summary>
    public int RowCount { get; set; }
    public IEnumerable<AiTrafficTopCountryApiItem> Items { get; set; } = Array.Empty<AiTrafficTopCountryApiItem>();
}
