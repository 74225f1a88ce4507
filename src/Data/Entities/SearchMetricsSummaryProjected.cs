/*
 * Current-period totals next to previous-period totals for clicks, impressions, keyword count and
 * average position; only the positions are nullable.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class SearchMetricsSummaryProjected
{
    public int Clicks { get; set; }
    public int PreviousClicks { get; set; }
    public int Impressions { get; set; }
    public int PreviousImpressions { get; set; }
    public int Keywords { get; set; }
    public int PreviousKeywords { get; set; }
    public decimal? Position { get; set; }
    public decimal? PreviousPosition { get; set; }
}
