/*
 * Clicks and impressions for the current period, paired with the previous period's values.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class ClicksAndImpressionsSummaryProjected
{
    public int Clicks { get; set; }
    public int PreviousClicks { get; set; }
    public int Impressions { get; set; }
    public int PreviousImpressions { get; set; }
}
