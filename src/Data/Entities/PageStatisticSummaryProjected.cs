/*
 * Page-level totals for the current and previous period: clicks, impressions, keyword count and
 * nullable position.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class PageStatisticSummaryProjected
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
